using System;
using Xunit;

namespace ProjectTracking.Tests
{
	public class LoginTests
	{
		public LoginTests()
		{
			Db.FreeSeats();
		}

		[Fact]
		public void LogInGoesBackToTheReturnUrlAndTheHeaderShowsTheUser()
		{
			var b = new Browser();
			b.LogIn("admin", "admin", "/Authentication/Common/NotAllowed.aspx");
			Assert.EndsWith("/Authentication/Common/NotAllowed.aspx", b.Path);
			b.Get("/Default.aspx");
			Assert.Contains("Login.aspx?ReturnUrl=", b.Html, StringComparison.OrdinalIgnoreCase);
			Assert.Contains("Administrator", b.Html);
		}

		[Fact]
		public void AWrongPasswordIsRefused()
		{
			var b = new Browser();
			b.LogIn("admin", "wrong");
			Assert.Contains("Sorry! Your login or password is incorrect.", b.Html);
			b.Get("/Default.aspx");
			Assert.EndsWith("/Authentication/Login.aspx", b.Path);
		}

		[Fact]
		public void AutoLogInTakesTheStoredHashAndTheAllowedAddress()
		{
			Db.AddUser("t_auto");
			Db.AddUser("t_farip", "10.9.8.7");
			var b = new Browser();
			b.Get("/Authentication/Login.aspx?type=auto&usr=t_farip&pwd=" + Db.Md5("pw"));
			Assert.Contains("Sorry! Your IP address is incorrect.", b.Html);
			b.Get("/Authentication/Login.aspx?type=auto&usr=t_auto&pwd=pw");
			Assert.Contains("Sorry! Your login or password is incorrect.", b.Html);
			b.Get("/Authentication/Login.aspx?type=auto&usr=t_auto&pwd=" + Db.Md5("pw") + "&ReturnUrl=%2fProjectTracking%2fDefault.aspx");
			Assert.EndsWith("/Default.aspx", b.Path);
			Assert.Contains("t_auto", b.Html);
		}

		[Fact]
		public void TheTrialSeatHoldsOneUserUntilHeLogsOff()
		{
			Db.AddUser("t_second");
			var first = new Browser();
			first.LogIn("admin", "admin");
			Assert.EndsWith("/Default.aspx", first.Path);
			var second = new Browser();
			second.LogIn("t_second", "pw");
			Assert.Contains("Maximum number of users reached.", second.Html);
			first.Get("/Authentication/Login.aspx");
			second.LogIn("t_second", "pw");
			Assert.EndsWith("/Default.aspx", second.Path);
		}

		[Fact]
		public void InactiveAndExpiredUsersAreRefused()
		{
			Db.AddUser("t_inactive", active: false);
			Db.AddUser("t_expired", expires: DateTime.Now.AddDays(-1));
			Db.AddUser("t_later", expires: DateTime.Now.AddDays(1));
			var b = new Browser();
			foreach (var name in new[] { "t_inactive", "t_expired" })
			{
				b.LogIn(name, "pw");
				Assert.Contains("Sorry! Your login or password is incorrect.", b.Html);
			}
			b.LogIn("t_later", "pw");
			Assert.EndsWith("/Default.aspx", b.Path);
		}

		[Fact]
		public void TheCommonPagesShowTheirMessages()
		{
			var b = new Browser();
			b.Get("/Authentication/Common/Error.aspx");
			Assert.Contains("not provided", b.Html);
			Assert.Contains("mailto:", b.Html);
			b.Get("/Authentication/Common/NotAllowed.aspx");
			Assert.Contains("mailto:", b.Html);
			b.Get("/Authentication/Common/License.aspx");
			Assert.Contains("licen", b.Html.ToLower());
		}
	}
}
