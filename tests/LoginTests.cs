/*
 * Checks log-in through the login form and through the type=auto query, and the messages for a
 * wrong password, a wrong IP address and a full trial seat. Each test uses new Browser instances;
 * the checks read the returned page, or rows of ctActiveUsers for the tests about seats. Seats are
 * filled either by a log-in or by rows inserted directly.
 */
using System;
using Xunit;

namespace ProjectTracking.Tests
{
	public class LoginTests
	{
		[Fact]
		public void LogInGoesBackToTheReturnUrlAndTheHeaderShowsTheUser()
		{
			var b = new Browser();
			b.LogIn("admin", "admin", "/Authentication/Common/NotAllowed.aspx");
			// The return URL was honoured, so the log-in lands on the requested page instead of
			// the default page.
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
			// No session was made, so the default page redirects to the login page.
			Assert.EndsWith("/Authentication/Login.aspx", b.Path);
		}

		[Fact]
		public void AutoLogInTakesTheStoredHashAndTheAllowedAddress()
		{
			Db.AddUser("t_auto");
			Db.AddUser("t_farip", "10.9.8.7");
			var b = new Browser();
			b.AutoLogIn("usr=t_farip&pwd=" + Db.Md5("pw"));
			Assert.Contains("Sorry! Your IP address is incorrect.", b.Html);
			// pwd must be the stored MD5 hash; the plain password fails.
			b.AutoLogIn("usr=t_auto&pwd=pw");
			Assert.Contains("Sorry! Your login or password is incorrect.", b.Html);
			// The ReturnUrl is escaped and includes the application path.
			b.AutoLogIn("usr=t_auto&pwd=" + Db.Md5("pw") + "&ReturnUrl=%2fProjectTracking%2fDefault.aspx");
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
			// The form itself: LogIn would log the first user off.
			second.Get("/Authentication/Login.aspx");
			// Filling in the form directly avoids TakeTheSeat, so the first user keeps his seat.
			second.Post("LoginBtn", "UserNameTxt", "t_second", "PasswordTxt", "pw");
			Assert.Contains("Maximum number of users reached. Wait for a user to log off, and then try again.", second.Html);
			first.LogOff();
			second.LogIn("t_second", "pw");
			Assert.EndsWith("/Default.aspx", second.Path);
		}

		[Fact]
		public void MoreActiveUsersThanTheLicenceHoldsSendALogInToTheLicencePage()
		{
			int one = Db.AddUser("t_seat1"), two = Db.AddUser("t_seat2");
			Db.AddUser("t_seat3");
			// Two other users take seats, one more than the trial holds.
			Db.Scalar("insert into ctActiveUsers(UserId, TimeStamp) values(@p0, now()), (@p1, now())", one, two);
			var b = new Browser();
			b.LogIn("t_seat3", "pw");
			// With more seats taken than the licence allows, a log-in is sent to the License page.
			Assert.Equal("/Authentication/Common/License.aspx", b.Path);
			b.Get("/Default.aspx");
			// The License page keeps no log-in, so the default page returns to the login page.
			Assert.EndsWith("/Authentication/Login.aspx", b.Path);
			Assert.Equal(one + "," + two, Convert.ToString(Db.Scalar("select group_concat(UserId order by UserId) from ctActiveUsers")));
			// The two free their seats their way: a log-in by the form first ends the user's own seat; the first is refused
			// while the second still holds his, the second gets in and logs off.
			var first = new Browser();
			first.LogIn("t_seat1", "pw");
			// t_seat2 still holds his seat, so t_seat1 is refused even after his own seat ends.
			Assert.Contains("Maximum number of users reached. Wait for a user to log off, and then try again.", first.Html);
			first.LogOff();
			Assert.Equal(two.ToString(), Convert.ToString(Db.Scalar("select group_concat(UserId) from ctActiveUsers")));
			var second = new Browser();
			second.LogIn("t_seat2", "pw");
			Assert.EndsWith("/Default.aspx", second.Path);
			second.LogOff();
			Assert.Equal(0, Convert.ToInt32(Db.Scalar("select count(*) from ctActiveUsers")));
		}

		[Fact]
		public void TheCommonPagesShowTheirMessages()
		{
			var b = new Browser();
			// The common pages are requested without logging in.
			b.Get("/Authentication/Common/Error.aspx");
			Assert.Contains("not provided", b.Html);
			Assert.Contains("mailto:", b.Html);
			b.Get("/Authentication/Common/NotAllowed.aspx");
			Assert.Contains("mailto:", b.Html);
		}
	}
}
