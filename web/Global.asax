<%@ Application Language="C#" %>
<script runat="server">
	// Fills the role/right cache (HasRight is false without it), starts or stops the
	// subscription scheduler (appSetting AutostartScheduler) and keeps the page history
	// that every Back and Cancel uses.
	void Application_Start(object sender, EventArgs e)
	{
		BraroRia.Authentication.SetCacheRoleRight.SetCache();
		BraroRia.ProjectTracking.SourceControl.Global.OnApplicationStart();
	}

	void Application_PreRequestHandlerExecute(object sender, EventArgs e)
	{
		// Mono's worker threads can carry an earlier request's thread abort over (its AbortRequested state and
		// the mark that decides whether a caught abort is raised again at the end of the catch); a page's
		// catch (Exception) around Response.Redirect then swallows the redirect and the page runs on. A fresh
		// abort, reset at once, clears both, so each Response.Redirect/End ends the request as on .NET.
		try { System.Threading.Thread.CurrentThread.Abort(); }
		catch (System.Threading.ThreadAbortException) { System.Threading.Thread.ResetAbort(); }
		if (Context.Session != null)
			BraroRia.ProjectTracking.PageNavigator.Track(Request, Session);
	}
</script>
