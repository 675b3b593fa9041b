<%@ Page Language="C#" EnableViewState="false" ValidateRequest="false" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="System.Xml.Linq" %>
<%@ Import Namespace="ObvaBex.Controls.MultiFilesUpload" %>
<%@ Import Namespace="SourceCode.Forms.Controls.Web.SDK.Attributes" %>
<%@ Register Assembly="ObvaBex.Controls.MultiFilesUpload" Namespace="ObvaBex.Controls.MultiFilesUpload" TagPrefix="obx" %>
<script runat="server">
    // The SmartForms designer's part: reads the control's definition, applies the values the settings dialog
    // posts, lists the properties and opens the dialogs the definition names.
    XElement definition;
    string values;

    protected void Page_Load(object sender, EventArgs e)
    {
        var type = typeof(BZmultifilesUploadControl);
        var name = ((ControlTypeDefinitionAttribute)type.GetCustomAttributes(typeof(ControlTypeDefinitionAttribute), false)[0]).ResourceName;
        using (var stream = type.Assembly.GetManifestResourceStream(name))
            definition = XElement.Load(stream);

        var posted = Request.Unvalidated["propertyConfig_propertiesXml"];
        if (!string.IsNullOrEmpty(posted))
            foreach (var p in XElement.Parse(posted).Elements("Property"))
                type.GetProperty((string)p.Attribute("Name"), typeof(string)).SetValue(Upload, (string)p.Attribute("Value"));

        var props = definition.Element("Properties").Elements("Prop").Select(p => new {
            Name = (string)p.Attribute("friendlyname"), Id = (string)p.Attribute("ID"),
            Value = (string)type.GetProperty((string)p.Attribute("ID"), typeof(string)).GetValue(Upload) ?? "" }).ToList();
        values = new XElement("Properties", props.Select(p => new XElement("Property", new XAttribute("Name", p.Id), new XAttribute("Value", p.Value))))
            .ToString(SaveOptions.DisableFormatting);
        Grid.DataSource = props;
        Grid.DataBind();

        foreach (var c in definition.Element("PropertyConfigurations").Elements("PropertyConfiguration"))
        {
            Dialogs.Controls.Add(new LiteralControl("<h2>" + HttpUtility.HtmlEncode((string)c.Attribute("title")) + "</h2><div class=\"dialog\">"));
            Dialogs.Controls.Add((Control)Activator.CreateInstance(type.Assembly.GetType((string)c.Attribute("type")), true));
            Dialogs.Controls.Add(new LiteralControl("</div>"));
        }
    }

    // The SmartObjects the designer offers in the settings dialog, from the K2 stand-in's smartobjects.xml.
    string SmartObjects()
    {
        var home = Environment.GetEnvironmentVariable("K2_STANDIN_HOME");
        var doc = XDocument.Load(Path.Combine(string.IsNullOrEmpty(home) ? Directory.GetCurrentDirectory() : home, "smartobjects.xml"));
        return Newtonsoft.Json.JsonConvert.SerializeObject(doc.Root.Elements("smartobject").Select(so => new {
            name = (string)so.Attribute("name"),
            methods = so.Elements("method").Select(m => new { name = (string)m.Attribute("name"), type = (string)m.Attribute("type") }),
            properties = so.Elements("property").Select(p => new { name = (string)p.Attribute("name"), type = (string)p.Attribute("type") })
        }));
    }
</script>
<!DOCTYPE html>
<html>
<head>
  <title>Designer: Multi Files Upload</title>
  <script>window.K2StandIn = { smartObjects: <%= SmartObjects() %> };</script>
  <style>.dialog { border: 1px solid #b0bac5; padding: 8px; max-width: 640px; } td { padding: 2px 12px 2px 0; }</style>
</head>
<body style="font-family: sans-serif; margin: 24px">
  <form id="form1" runat="server">
    <h1><%= HttpUtility.HtmlEncode((string)definition.Element("DisplayName")) %> at design time</h1>
    <obx:BZmultifilesUploadControl ID="Upload" runat="server" State="Designtime" FileLimit="3" />
    <h2>Properties</h2>
    <asp:Repeater ID="Grid" runat="server">
      <HeaderTemplate><table id="properties"></HeaderTemplate>
      <ItemTemplate><tr><td><%# Eval("Name") %></td><td><%# HttpUtility.HtmlEncode(Eval("Value")) %></td></tr></ItemTemplate>
      <FooterTemplate></table></FooterTemplate>
    </asp:Repeater>
    <asp:PlaceHolder ID="Dialogs" runat="server" />
    <p><input type="submit" id="apply" value="Apply settings" /></p>
    <script>document.getElementById('propertyConfig_propertiesXml').value = '<%= HttpUtility.JavaScriptStringEncode(values) %>';</script>
  </form>
</body>
</html>
