/*
 * Server pieces behind the upload control's editing dialogs and its browser calls. Two property
 * configuration classes each register the same stylesheet plus their own script, and render mostly
 * empty markup skeletons: named panels, a lookup box and dropdowns with no items. Their IDs are
 * the only link to the scripts that fill them. The Handler class answers AJAX requests by reading
 * the method parameter and passing the request to a matching helper method, writing that method's
 * string result as the response body. Only the upload branch catches failures and turns them into
 * a 500 reply; unknown or missing methods get 404.
 */
using System;
using System.Web;
using System.Web.UI;
using ObvaBex.Controls.MultiFilesUploadHelper;
using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls;
using Panel = SourceCode.Forms.Web.Controls.Panel;

namespace ObvaBex.Controls.MultiFilesUpload;

[ClientScript("ObvaBex.Controls.MultiFilesUpload.Scripts.BZmultifilesUploadLicenseScript.js")]
[ClientCss("ObvaBex.Controls.MultiFilesUpload.Styles.BZmultifilesUploadControlStyle.css")]
internal class BZmultifilesUploadLicense : PropertyConfigurationBase {
    /// <summary>
    /// Initializes a new instance of the <see cref="BZmultifilesUploadLicense" /> class.
    /// </summary>
    public BZmultifilesUploadLicense() {
        // The script and stylesheet registered here are the same embedded resources named in the
        // class attributes.
        Name = "BZmultifilesUploadLicense";

        CodePaths.Add("BZmultifilesUploadLicenseJS", "ObvaBex.Controls.MultiFilesUpload.Scripts.BZmultifilesUploadLicenseScript.js");
        FormattingPaths.Add(
            "BZmultifilesUploadStyles",
            "ObvaBex.Controls.MultiFilesUpload.Styles.BZmultifilesUploadControlStyle.css");
    }

    /// <summary>
    /// Method to render the License dialog.
    /// </summary>
    /// <param name="writer">writer</param>
    public override void RenderControl(HtmlTextWriter writer) {
        // The display template panel is rendered on its own before the page, so in the output it
        // sits beside the page, not inside it.
        new PanelInternal { ControlID = "BZmultifilesUploadLicense_DisplayTemplatePanel" }.RenderControl(writer);

        PanelInternal firstPage =
            new() { ControlID = "BZmultifilesUploadLicense_Page", CssClass = "wrapper" };

        // Div as a child of div container
        PanelInternal internalDiv =
            new() {
                ControlID = "BZmultifilesUploadLicense_PageInternal",
                CssClass = "wrapper"
            };

        // Panel
        Panel panelContainer = new() { Behavior = Panel.Behaviors.Scroll };
        // The resulting nesting is page div, then a scrolling Panel, whose content template holds
        // the inner wrapper div. Nothing is placed inside that inner div here.
        firstPage.Controls.Add(panelContainer);

        // Panel content
        GenericTemplateImplementation panelContent = new();
        panelContent.InstantiateControls.Add(internalDiv);

        // dataContent stuff
        panelContainer.Content = panelContent;

        // Render page
        firstPage.RenderControl(writer);
    }
}

/// <summary>Handler description.</summary>
[ClientAjaxHandler("BZmultifilesUpload.handler")]
public class Handler : IHttpHandler {
    #region IHttpHandler Members
    /// <summary>Gets a value indicating whether is reusable.</summary>
    /// <value>The value indicating whether is reusable.</value>
    bool IHttpHandler.IsReusable => true;

    /// <summary>Processes the request.</summary>
    /// <param name="context">Http Context.</param>
    void IHttpHandler.ProcessRequest(HttpContext context) {
        // HttpRequest's indexer searches the query string, form, cookies and server variables in
        // turn. If none of them has method, the value is null and the request falls through to the
        // 404 branch.
        var method = context.Request["method"];

        if (method == "getLicensingInfo") {
            context.Response.StatusCode = 200;
            // The licensing info string from the helper is written unchanged as the body.
            context.Response.Write(BZmultifilesUploadHelper.GetLicensingInfo());
        }
        else if (method == "validateLicenseKey") {
            context.Response.StatusCode = 200;
            // The boolean result of the license check is reduced to the plain text valid or
            // invalid.
            context.Response.Write(BZmultifilesUploadHelper.CheckLicenseKey(context.Request) ? "valid" : "invalid");
        }
        else if (method == "getInternalControl") {
            context.Response.StatusCode = 200;
            context.Response.Write(BZmultifilesUploadHelper.GetControlContainer(context.Request));
        }
        else if (method == "uploadFiles") {
            // Only this branch is guarded. An exception from any other helper call escapes the
            // handler unhandled, while a failed save returns 500 with the exception message as the
            // body.
            try {
                context.Response.StatusCode = 200;
                context.Response.Write(BZmultifilesUploadHelper.SaveFiles(context.Request));
            }
            catch (Exception ex) {
                context.Response.StatusCode = 500;
                context.Response.Write(ex.Message);
            }
        }
        else {
            context.Response.StatusCode = 404;
            context.Response.Write("Page not found");
        }
    }
    #endregion
}

[ClientScript("ObvaBex.Controls.MultiFilesUpload.Scripts.BZmultifilesUploadConfigScript.js")]
[ClientCss("ObvaBex.Controls.MultiFilesUpload.Styles.BZmultifilesUploadControlStyle.css")]
internal class BZmultifilesUploadConfig : PropertyConfigurationBase {
    /// <summary>
    /// Initializes a new instance of the <see cref="BZmultifilesUploadConfig" /> class.
    /// </summary>
    public BZmultifilesUploadConfig() {
        // This follows the same resource pattern as the license page, with the config script in
        // place of the license script.
        Name = "BZmultifilesUploadConfig";

        CodePaths.Add("BZmultifilesUploadConfigJS", "ObvaBex.Controls.MultiFilesUpload.Scripts.BZmultifilesUploadConfigScript.js");
        FormattingPaths.Add(
            "BZmultifilesUploadStyles",
            "ObvaBex.Controls.MultiFilesUpload.Styles.BZmultifilesUploadControlStyle.css");
    }

    /// <summary>
    /// Method to render the configuration dialog.
    /// </summary>
    /// <param name="writer">writer</param>
    public override void RenderControl(HtmlTextWriter writer) {
        // Create page container
        PanelInternal firstPage =
            new() { ControlID = "BZmultifilesUploadConfig_firstPage", CssClass = "wrapper" };

        // Panel
        Panel panelContainer = new() { Behavior = Panel.Behaviors.Scroll };
        // The first page is a scrolling panel whose template holds one empty div with ID
        // BZmultifilesUploadConfig_TreeCont. The page is rendered right away below, before the
        // second page is built.
        firstPage.Controls.Add(panelContainer);

        // Panel content
        GenericTemplateImplementation panelContent = new();
        PanelInternal internalDiv =
            new() { ControlID = "BZmultifilesUploadConfig_TreeCont" };
        panelContent.InstantiateControls.Add(internalDiv);

        // dataContent stuff
        panelContainer.Content = panelContent;

        // Render page
        firstPage.RenderControl(writer);

        // This panel lands between the two pages in the output, because each RenderControl call
        // appends to the writer as soon as it runs.
        new PanelInternal { ControlID = "BZmultifilesUploadConfig_DisplayTemplatePanel" }.RenderControl(writer);

        PanelInternal secondPage =
            new() {
                ControlID = "BZmultifilesUploadConfig_secondPage",
                CssClass = "wrapper"
            };

        // Div as a child of div container
        PanelInternal secondPageInternalDiv =
            new() {
                ControlID = "BZmultifilesUploadConfig_secondPageInternal",
                CssClass = "wrapper"
            };

        // Panel
        Panel secondPagePanelContainer = new() { Behavior = Panel.Behaviors.Scroll };
        // The second page repeats the first page's nesting of page, scroll panel, template and
        // inner div. Every form field below is added to that inner div.
        secondPage.Controls.Add(secondPagePanelContainer);

        // Panel content
        GenericTemplateImplementation secondPagePanelContent = new();
        secondPagePanelContent.InstantiateControls.Add(secondPageInternalDiv);

        // dataContent stuff
        secondPagePanelContainer.Content = secondPagePanelContent;

        // Form Fields inside Div
        FormField ffSmartObject = new() { ID = "BZmultifilesUploadConfig_ffSmartObject", Text = "SmartObject" };

        // The lookup box is marked read-only, so it cannot be typed into, and it carries a
        // separate button ID.
        LookupBox soLookupBox =
            new() { ID = "BZmultifilesUploadConfig_SOTextBox", ButtonID = "BZmultifilesUploadConfig_SOButton", Icon = "none" };
        soLookupBox.Attributes.Add("readonly", "readonly");
        ffSmartObject.Controls.Add(soLookupBox);

        secondPageInternalDiv.Controls.Add(ffSmartObject);

        // Form Fields inside Div
        FormField ffAssociationMethod =
            new() { ID = "BZmultifilesUploadConfig_ffAssociationMethod", Text = "Create Method" };
        // Dropdowns are created without items; the server supplies no options for any of them.
        DropDownListInternal ddListAssociationMethod =
            new() { ControlID = "BZmultifilesUploadConfig_ddListAssociationMethod", CssClass = "icon-control" };
        ffAssociationMethod.Controls.Add(ddListAssociationMethod);

        secondPageInternalDiv.Controls.Add(ffAssociationMethod);

        // ff Properties Mapping
        FormField ffPropertyMapping =
            new() { ID = "BZmultifilesUploadConfig_ffPropertyMapping", Text = "Properties Mapping" };
        // This field has no child control and serves only as a section label for the mapping
        // fields that follow.
        secondPageInternalDiv.Controls.Add(ffPropertyMapping);

        // The five mapping dropdowns (key, file name, size, content and group key) line up by
        // label with the control's IdProperty, FileNameProperty, FileSizeProperty,
        // FileContentProperty and GroupKeyProperty attributes.
        FormField ffKeyPropertyName =
            new() { ID = "BZmultifilesUploadConfig_ffKeyPropertyName", Text = "Key Property" };
        DropDownListInternal ddListKeyPropertyName =
            new() { ControlID = "BZmultifilesUploadConfig_ddListKeyPropertyName", CssClass = "icon-control" };
        ffKeyPropertyName.Controls.Add(ddListKeyPropertyName);

        secondPageInternalDiv.Controls.Add(ffKeyPropertyName);

        // ff File Name Property
        FormField ffFileNamePropertyName =
            new() { ID = "BZmultifilesUploadConfig_ffFileNamePropertyName", Text = "File Name" };
        DropDownListInternal ddListFileNamePropertyName =
            new() { ControlID = "BZmultifilesUploadConfig_ddListFileNamePropertyName", CssClass = "icon-control" };
        ffFileNamePropertyName.Controls.Add(ddListFileNamePropertyName);

        secondPageInternalDiv.Controls.Add(ffFileNamePropertyName);

        FormField ffFileSizePropertyName =
            new() { ID = "BZmultifilesUploadConfig_ffFileSizePropertyName", Text = "File Size" };
        DropDownListInternal ddListFileSizePropertyName =
            new() { ControlID = "BZmultifilesUploadConfig_ddListFileSizePropertyName", CssClass = "icon-control" };
        ffFileSizePropertyName.Controls.Add(ddListFileSizePropertyName);

        secondPageInternalDiv.Controls.Add(ffFileSizePropertyName);

        FormField ffFileContentPropertyName =
            new() { ID = "BZmultifilesUploadConfig_ffFileContentPropertyName", Text = "File Content" };
        DropDownListInternal ddListFileContentPropertyName =
            new() { ControlID = "BZmultifilesUploadConfig_ddListFileContentPropertyName", CssClass = "icon-control" };
        ffFileContentPropertyName.Controls.Add(ddListFileContentPropertyName);

        secondPageInternalDiv.Controls.Add(ffFileContentPropertyName);

        // ff Group Key Property
        FormField ffGroupKeyPropertyName =
            new() { ID = "BZmultifilesUploadConfig_ffGroupKeyPropertyName", Text = "Group Key" };
        DropDownListInternal ddListGroupKeyPropertyName =
            new() { ControlID = "BZmultifilesUploadConfig_ddListGroupKeyPropertyName", CssClass = "icon-control" };
        ffGroupKeyPropertyName.Controls.Add(ddListGroupKeyPropertyName);

        secondPageInternalDiv.Controls.Add(ffGroupKeyPropertyName);

        // Render the inner page content
        secondPage.RenderControl(writer);

        // hidden textbox to store data
        TextBoxInternal hiddenTextBox = new() { ControlID = "propertyConfig_propertiesXml" };
        // The textbox is hidden with an inline display: none rather than left out, so the element
        // exists in the page but stays invisible. It is rendered last, after both pages.
        hiddenTextBox.Style.Add("display", "none");
        hiddenTextBox.RenderControl(writer);
    }
}
