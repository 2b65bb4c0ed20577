using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectTracking.Tests
{
	/// <summary>
	/// A browser for the running site (./site start): keeps cookies, follows redirects and posts a
	/// WebForms form back with its hidden fields, inputs and the clicked button's name.
	/// </summary>
	public class Browser
	{
		/// <summary>The site's application path, under which every page is served.</summary>
		public const string App = "/ProjectTracking";
		public const string Root = "http://127.0.0.1:8080" + App;
		readonly HttpClient client;
		public string Html = "";
		public Uri Url;

		/// <summary>The current page's path within the application, e.g. /Default.aspx.</summary>
		public string Path => Url.AbsolutePath.StartsWith(App + "/") ? Url.AbsolutePath.Substring(App.Length) : Url.AbsolutePath;

		public readonly CookieContainer Cookies = new CookieContainer();

		public Browser()
		{
			var handler = new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = true };
			client = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(5) };
		}

		public string Get(string path)
		{
			return Read(client.GetAsync(Root + path).Result);
		}

		/// <summary>Posts the current page's form; a field of value null is left out (an unticked box).</summary>
		public string Post(string button, params string[] fields)
		{
			return Send(button, fields, form => new FormUrlEncodedContent(form));
		}

		/// <summary>Posts the current page's form as multipart/form-data, with a file in the input named fileField.</summary>
		public string PostFile(string button, string fileField, string fileName, byte[] content, string contentType, params string[] fields)
		{
			return Send(button, fields, form =>
			{
				var body = new MultipartFormDataContent();
				foreach (var f in form)
					body.Add(new StringContent(f.Value), "\"" + f.Key + "\"");
				var file = new ByteArrayContent(content);
				file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
				body.Add(file, "\"" + fileField + "\"", "\"" + fileName + "\"");
				return body;
			});
		}

		string Send(string button, string[] fields, Func<Dictionary<string, string>, HttpContent> content)
		{
			var form = Fields();
			if (button != null)
				form[button] = Regex.Match(Html, "name=\"" + Regex.Escape(button) + "\"[^>]*value=\"([^\"]*)\"").Groups[1].Value;
			for (int i = 0; i < fields.Length; i += 2)
			{
				if (fields[i + 1] == null) form.Remove(fields[i]);
				else form[fields[i]] = fields[i + 1];
			}
			string action = WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
			return Read(client.PostAsync(new Uri(Url, action), content(form)).Result);
		}

		/// <summary>GETs, or POSTs a raw body, with this browser's cookies as the ActiveX control does; returns the
		/// body and leaves the current page (Url, Html) as it is.</summary>
		public byte[] Raw(string path, byte[] body = null)
		{
			var r = body == null ? client.GetAsync(Root + path).Result : client.PostAsync(Root + path, new ByteArrayContent(body)).Result;
			return r.Content.ReadAsByteArrayAsync().Result;
		}

		/// <summary>Raises a server event the way __doPostBack does (link buttons, AutoPostBack).</summary>
		public string PostBack(string target, string argument = "", params string[] fields)
		{
			var all = new List<string>(fields) { "__EVENTTARGET", target, "__EVENTARGUMENT", argument };
			return Post(null, all.ToArray());
		}

		Dictionary<string, string> Fields()
		{
			var form = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(Html, "<input[^>]*>", RegexOptions.IgnoreCase))
			{
				string tag = m.Value, name = Attr(tag, "name"), type = Attr(tag, "type").ToLower();
				if (name == "" || type == "submit" || type == "image" || type == "button") continue;
				if ((type == "checkbox" || type == "radio") && !Regex.IsMatch(tag, "checked", RegexOptions.IgnoreCase)) continue;
				form[name] = WebUtility.HtmlDecode(Attr(tag, "value"));
				if (type == "checkbox" && Attr(tag, "value") == "") form[name] = "on";
			}
			foreach (Match m in Regex.Matches(Html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
			{
				Match sel = Regex.Match(m.Groups[2].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option[^>]*value=\"([^\"]*)\"[^>]*selected", RegexOptions.IgnoreCase);
				Match first = Regex.Match(m.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"", RegexOptions.IgnoreCase);
				string value = sel.Success ? sel.Groups[1].Value + sel.Groups[2].Value : first.Groups[1].Value;
				form[m.Groups[1].Value] = WebUtility.HtmlDecode(value);
			}
			foreach (Match m in Regex.Matches(Html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(?:\r?\n)?(.*?)</textarea>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
				form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
			return form;
		}

		static string Attr(string tag, string name)
		{
			return Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase).Groups[1].Value;
		}

		string Read(HttpResponseMessage response)
		{
			Url = response.RequestMessage.RequestUri;
			Html = response.Content.ReadAsStringAsync().Result;
			return Html;
		}

		/// <summary>The browser that logged in last: the trial licence's one seat is his until he logs off.</summary>
		static Browser loggedIn;

		/// <summary>The browser that logged in last logs off when the run ends, so the next run finds the seat free.</summary>
		static Browser()
		{
			EventHandler logOff = (sender, e) => loggedIn?.LogOff();
			AppDomain.CurrentDomain.DomainUnload += logOff;
			AppDomain.CurrentDomain.ProcessExit += logOff;
		}

		/// <summary>Logs in through the login page's form, after the browser that logged in last has logged off.</summary>
		public string LogIn(string user, string password, string returnUrl = null)
		{
			TakeTheSeat();
			Get("/Authentication/Login.aspx" + (returnUrl == null ? "" : "?ReturnUrl=" + Uri.EscapeDataString(App + returnUrl)));
			return Post("LoginBtn", "UserNameTxt", user, "PasswordTxt", password);
		}

		/// <summary>Logs in by the login page's query (type=auto; usr, pwd and ReturnUrl given), after the browser that logged in last has logged off.</summary>
		public string AutoLogIn(string query)
		{
			TakeTheSeat();
			return Get("/Authentication/Login.aspx?type=auto&" + query);
		}

		/// <summary>Logs off as the user does: opening the login page ends the session's log-in and frees its seat.</summary>
		public void LogOff()
		{
			Get("/Authentication/Login.aspx");
			if (loggedIn == this) loggedIn = null;
		}

		/// <summary>The browser that logged in last, when it is another, logs off; this one is the last from now on.</summary>
		void TakeTheSeat()
		{
			if (loggedIn != null && loggedIn != this) loggedIn.LogOff();
			loggedIn = this;
		}
	}

	/// <summary>The site's database, for the data a test sets up itself.</summary>
	public static class Db
	{
		const string ConnectionString = "Server=127.0.0.1;Port=3307;Database=ProjectTracking;Uid=pt;Pwd=pt;AllowUserVariables=true";

		public static object Scalar(string sql, params object[] args)
		{
			using (var c = new MySqlConnection(ConnectionString))
			{
				c.Open();
				var cmd = new MySqlCommand(sql, c);
				for (int i = 0; i < args.Length; i++)
					cmd.Parameters.AddWithValue("@p" + i, args[i]);
				return cmd.ExecuteScalar();
			}
		}

		/// <summary>Adds an active user with the password "pw" and returns its id.</summary>
		public static int AddUser(string name, string ipAddress = "", bool active = true, DateTime? expires = null)
		{
			Scalar("delete from ctUser where UserName = @p0", name);
			return Convert.ToInt32(Scalar(@"insert into ctUser(UserName, Password, FirstName, LastName, Title, TimeZone, IPAddress, Email, SendCredentials, Expires, Active)
				values(@p0, @p1, 'Test', @p0, '', 0, @p2, '', 0, @p3, @p4); select last_insert_id()",
				name, Md5("pw"), ipAddress, expires, active));
		}

		/// <summary>Adds an active project (replacing one of that name) and returns its id.</summary>
		public static int AddProject(string name)
		{
			Scalar("delete from ctProject where Name = @p0", name);
			return Convert.ToInt32(Scalar("insert into ctProject(Name, Description, Active) values(@p0, '', 1); select last_insert_id()", name));
		}

		public static string Md5(string text)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
				return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text))).Replace("-", "");
		}

		/// <summary>Adds a SourceControl project (replacing one of that name) with its root folder, as sp_scProjectInsert makes it; returns its id.</summary>
		public static int AddScProject(string name)
		{
			Scalar("delete from ctProject where Name = @p0", name);
			return Convert.ToInt32(Scalar("call sp_scProjectInsert(@p0, '', 1, '1', @r); select @r", name));
		}

		/// <summary>Adds a user (Db.AddUser) holding role (Developer unless given) in the project, with his working folder (none when null); returns its id.</summary>
		public static int AddDeveloper(string name, int project, string folder, int role = 1)
		{
			int id = AddUser(name);
			Scalar("insert into atUserRole(UserId, ProjectId, RoleId) values(@p0, @p1, @p2)", id, project, role);
			if (folder != null) Scalar("insert into scUserProjectPath values(@p0, @p1, @p2)", id, project, folder);
			return id;
		}
	}

	/// <summary>What the tests of several pages share: the log-in, the ActiveX control's transfers and what they read off a page.</summary>
	public static class Site
	{
		const string Client = "/SourceControl/Client/";

		/// <summary>A new browser logged in through the form (the browser that logged in last logs off first).</summary>
		public static Browser LogIn(string user, string password = "pw")
		{
			var b = new Browser();
			b.LogIn(user, password);
			return b;
		}

		/// <summary>Uploads text as the control does: sizes and MD5 in the query, the raw deflate body; wrongSize misstates the compressed size.</summary>
		public static void Upload(Browser b, string query, string text, int wrongSize = 0)
		{
			byte[] d = Encoding.UTF8.GetBytes(text);
			var ms = new MemoryStream();
			using (var z = new DeflateStream(ms, CompressionMode.Compress, true)) z.Write(d, 0, d.Length);
			b.Raw(Client + "Upload.aspx?" + query + "&FileSize=" + d.Length + "&FileSizeCompressed=" + (ms.Length + wrongSize) + "&MD5=" + Db.Md5(text), ms.ToArray());
		}

		/// <summary>Downloads as the control does: checks the 8-byte header and inflates; null when no file came.</summary>
		public static string Download(Browser b, string query)
		{
			byte[] r = b.Raw(Client + "Download.aspx?" + query);
			if (r.Length < 8) return null;
			int size = BitConverter.ToInt32(r, 0);
			Assert.Equal(r.Length - 8, BitConverter.ToInt32(r, 4));
			var d = new byte[size];
			using (var z = new DeflateStream(new MemoryStream(r, 8, r.Length - 8), CompressionMode.Decompress))
				for (int n = 0, k; n < size && (k = z.Read(d, n, size - n)) > 0; n += k) { }
			return Encoding.UTF8.GetString(d);
		}

		/// <summary>The text of the page's lblError.</summary>
		public static string Err(string html) => Regex.Match(html, "id=\"lblError\"[^>]*>([^<]*)").Groups[1].Value.Trim();

		/// <summary>The __doPostBack target of the link (Select, Edit, Update, Delete...) in the grid row holding text ("" for any row).</summary>
		public static string Link(string html, string text, string link)
		{
			foreach (Match tr in Regex.Matches(html, "<tr.*?</tr>", RegexOptions.Singleline))
			{
				var m = Regex.Match(tr.Value, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;&#39;\\)\">" + link + "<");
				if (tr.Value.Contains(text) && m.Success) return m.Groups[1].Value;
			}
			throw new Exception("no " + link + " link in the row of " + text);
		}

		/// <summary>The name of the check box labelled label.</summary>
		public static string Box(string html, string label) => Regex.Match(html, "name=\"([^\"]*)\"[^>]*/><label[^>]*>" + Regex.Escape(label) + "</label>").Groups[1].Value;

		/// <summary>The query's first value as text.</summary>
		public static string Row(string sql, params object[] args) => Convert.ToString(Db.Scalar(sql, args));
	}
}
