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
		if (Context.Session != null)
			BraroRia.ProjectTracking.PageNavigator.Track(Request, Session);
	}
</script>
