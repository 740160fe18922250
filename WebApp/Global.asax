<%@ Application Language="C#" %>
<%@ Import Namespace="System.Web.Http" %>
<%@ Import Namespace="AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility" %>
<script runat="server">
    // The console's Web API: the controllers' attribute routes, and the filters of 138 for every action
    // (session cookie / bearer token sign-in, menu permission, action logging, error JSON).
    void Application_Start(object sender, EventArgs e)
    {
        log4net.Config.XmlConfigurator.Configure();
        AlmeZo.CALLEDOR.Utilities.WebUtilities.AuditUtilityModule.InitAuditUtilityModule(Server.MapPath("~/App_Data/AuditUserEventLog.xml"));
        GlobalConfiguration.Configure(config =>
        {
            config.MapHttpAttributeRoutes();
            config.Filters.Add(new WebSessionAuthFilterAttribute());
            config.Filters.Add(new BackendSessionAuthFilterAttribute());
            config.Filters.Add(new ExternalAPIAuthFilterAttribute());
            config.Filters.Add(new RestfulAuthorizationFilterAttribute());
            config.Filters.Add(new RestfulActionFilterAttribute());
            config.Filters.Add(new UnhandledExceptionFilterAttribute());
        });
    }
</script>
