// Stand-in for the ActiveX client component SourceControlClientLib.SourceControlClientClass
// (part 001, CLSID 8B34B516-539D-4808-8084-4876FDB59AE0). Mono has no COM, so the web assembly
// compiles this class in place of Interop.SourceControlClientLib.dll, with only the members that
// server code calls: ShowStatusDialog, Deploy and QuickDeploy. Deploy and QuickDeploy do the
// component's work: for each line "path?id*md5" of the list they download the file from
// Client/Download.aspx (8-byte header of original and compressed size, little-endian, then the
// raw deflate body), inflate it, check its MD5 and write it under the deploy folder, rewriting the
// status file after each file.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace SourceControlClientLib
{
	public class SourceControlClientClass
	{
		private short _ShowStatusDialog = 1;

		/// <summary>
		/// Non-zero shows the component's progress dialog. The stand-in runs inside the web server
		/// and has no dialog, so the value is only kept.
		/// </summary>
		public short ShowStatusDialog
		{
			get { return _ShowStatusDialog; }
			set { _ShowStatusDialog = value; }
		}

		/// <summary>
		/// Deploys every file of strSCBLDCRC (a build) to the folder strDeployUrl, overwriting what
		/// is there. Returns "" on success, else the error text.
		/// </summary>
		public string Deploy(string strSCUrl, string strDeployUrl, string strSCBLDCRC, string strStatusFile)
		{
			return Run(strSCUrl, strDeployUrl, strSCBLDCRC, strStatusFile, false);
		}

		/// <summary>
		/// Deploys the selected files like Deploy, but leaves alone (and does not download) a file
		/// whose copy in the deploy folder already has the listed MD5.
		/// </summary>
		public string QuickDeploy(string strSCUrl, string strDeployUrl, string strSCBLDCRC, string strStatusFile)
		{
			return Run(strSCUrl, strDeployUrl, strSCBLDCRC, strStatusFile, true);
		}

		#region Deployment
		private static string Run(string strSCUrl, string strDeployUrl, string strSCBLDCRC, string strStatusFile, bool SkipUnchanged)
		{
			try
			{
				Uri uri;
				string folder = Uri.TryCreate(strDeployUrl, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : strDeployUrl;
				folder = Path.GetFullPath(folder);
				string[] lines = (strSCBLDCRC == null ? "" : strSCBLDCRC).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				WriteStatus(strStatusFile, 0, "");
				for (int i = 0; i < lines.Length; i++)
				{
					int q = lines[i].IndexOf('?'), s = lines[i].IndexOf('*', q + 1);
					if (q < 1 || s < 0)
						return "Bad file entry: " + lines[i];
					string path = lines[i].Substring(0, q).Trim().TrimStart('\\', '/');
					string id = lines[i].Substring(q + 1, s - q - 1).Trim();
					string md5 = lines[i].Substring(s + 1).Trim();
					string target = Path.GetFullPath(Path.Combine(folder, path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar)));
					if (!(SkipUnchanged && File.Exists(target) && string.Equals(MD5Hex(File.ReadAllBytes(target)), md5, StringComparison.OrdinalIgnoreCase)))
					{
						byte[] data = Download(strSCUrl + "&FileId=" + id);
						if (data == null)
							return "Could not download " + path + ".";
						if (!string.Equals(MD5Hex(data), md5, StringComparison.OrdinalIgnoreCase))
							return "MD5 check failed for " + path + ".";
						Directory.CreateDirectory(Path.GetDirectoryName(target));
						if (File.Exists(target))
							File.SetAttributes(target, FileAttributes.Normal);
						File.WriteAllBytes(target, data);
					}
					WriteStatus(strStatusFile, (i + 1) * 100 / lines.Length, path);
				}
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>
		/// GETs one file from Client/Download.aspx and returns its inflated contents, or null when
		/// the answer is not a file (empty, or a login page).
		/// </summary>
		private static byte[] Download(string Url)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
			byte[] body;
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (Stream stream = response.GetResponseStream())
			using (MemoryStream ms = new MemoryStream())
			{
				if (response.ContentType == null || !response.ContentType.StartsWith("application/octet-stream"))
					return null;
				stream.CopyTo(ms);
				body = ms.ToArray();
			}
			if (body.Length < 8)
				return null;
			int originalSize = body[0] | body[1] << 8 | body[2] << 16 | body[3] << 24;
			int compressedSize = body[4] | body[5] << 8 | body[6] << 16 | body[7] << 24;
			if (compressedSize != body.Length - 8)
				return null;
			byte[] data = new byte[originalSize];
			if (compressedSize > 0)
				using (DeflateStream inflate = new DeflateStream(new MemoryStream(body, 8, compressedSize), CompressionMode.Decompress))
				{
					int read, total = 0;
					while (total < originalSize && (read = inflate.Read(data, total, originalSize - total)) > 0)
						total += read;
					if (total != originalSize)
						return null;
				}
			return data;
		}

		private static string MD5Hex(byte[] data)
		{
			StringBuilder sb = new StringBuilder(32);
			foreach (byte b in new MD5CryptoServiceProvider().ComputeHash(data))
				sb.Append(b.ToString("X2"));
			return sb.ToString();
		}

		/// <summary>
		/// Rewrites the whole status file as &lt;DeployStatus&gt;&lt;Status&gt;&lt;Percent/&gt;&lt;FileName/&gt;&lt;/Status&gt;&lt;/DeployStatus&gt;,
		/// which ServerDeployItem.ReadStatus reads below the document element.
		/// </summary>
		private static void WriteStatus(string StatusFile, int Percent, string FileName)
		{
			if (StatusFile != null && StatusFile.Length > 0)
				File.WriteAllText(StatusFile, string.Format("<DeployStatus><Status><Percent>{0}</Percent><FileName>{1}</FileName></Status></DeployStatus>", Percent, SecurityElement.Escape(FileName)));
		}
		#endregion
	}
}
