// Stand-in for the K2 SmartForms control SDK (SourceCode.Forms.*): the base control, the designer dialog base, the
// attributes and the designer's web controls, rendering plain HTML with the given IDs and classes. The SmartForms
// runtime's part is here too: a control's client scripts and stylesheets (embedded resources) reach the page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.SDK.Attributes
{
    public abstract class ResourceAttribute : Attribute
    {
        protected ResourceAttribute(string resourceName)
        {
            this.ResourceName = resourceName;
        }

        public string ResourceName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ControlTypeDefinitionAttribute : ResourceAttribute
    {
        public ControlTypeDefinitionAttribute(string resourceName) : base(resourceName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ClientScriptAttribute : ResourceAttribute
    {
        public ClientScriptAttribute(string resourceName) : base(resourceName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ClientCssAttribute : ResourceAttribute
    {
        public ClientCssAttribute(string resourceName) : base(resourceName) { }
    }

    /// <summary>Names the path at which SmartForms serves the class (an IHttpHandler).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ClientAjaxHandlerAttribute : Attribute
    {
        public ClientAjaxHandlerAttribute(string path)
        {
            this.Path = path;
        }

        public string Path { get; private set; }
    }
}

namespace SourceCode.Forms.Controls.Web.Shared
{
    public enum ControlState
    {
        Runtime,
        Designtime
    }

    public class GenericTemplateImplementation : ITemplate
    {
        public GenericTemplateImplementation()
        {
            this.InstantiateControls = new List<Control>();
        }

        public List<Control> InstantiateControls { get; private set; }

        public void InstantiateIn(Control container)
        {
            foreach (var control in InstantiateControls)
                container.Controls.Add(control);
        }
    }
}

namespace SourceCode.Forms.Controls.Web.SDK
{
    /// <summary>The SmartForms runtime's part: a control's embedded scripts and stylesheets reach the page, once each.</summary>
    internal static class ClientResources
    {
        /// <summary>Registers embedded scripts and stylesheets of a type's assembly with the page, once per page.</summary>
        internal static void Register(Control control, IEnumerable<string> scripts, IEnumerable<string> styles)
        {
            if (control.Page == null)
                return;
            var assembly = control.GetType().Assembly;
            foreach (var name in scripts.Concat(styles).Distinct())
            {
                var stream = assembly.GetManifestResourceStream(name);
                if (stream == null)
                    throw new InvalidOperationException("Embedded resource '" + name + "' does not exist.");
                string text;
                using (var reader = new StreamReader(stream))
                    text = reader.ReadToEnd();
                var isScript = scripts.Contains(name);
                control.Page.ClientScript.RegisterClientScriptBlock(typeof(ControlState), name, isScript ? text : "<style>" + text + "</style>", isScript);
            }
        }

        internal static IEnumerable<string> Names<T>(Type type) where T : ResourceAttribute
        {
            return type.GetCustomAttributes(typeof(T), true).Cast<T>().Select(a => a.ResourceName);
        }
    }

    public abstract class BaseControl : WebControl
    {
        protected BaseControl(string tag) : base(tag)
        {
            this.DesignFormattingPaths = new Dictionary<string, string>();
        }

        public ControlState State { get; set; }

        /// <summary>Stylesheets the designer loads for the control at design time.</summary>
        public Dictionary<string, string> DesignFormattingPaths { get; private set; }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (State == ControlState.Designtime)
                ClientResources.Register(this, new string[0], DesignFormattingPaths.Values);
            else
                ClientResources.Register(this, ClientResources.Names<ClientScriptAttribute>(GetType()), ClientResources.Names<ClientCssAttribute>(GetType()));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            EnsureChildControls();
            base.Render(writer);
        }
    }
}

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>A designer dialog: renders its pages and brings its scripts and stylesheets.</summary>
    public abstract class PropertyConfigurationBase : Control
    {
        protected PropertyConfigurationBase()
        {
            this.CodePaths = new Dictionary<string, string>();
            this.FormattingPaths = new Dictionary<string, string>();
        }

        public string Name { get; set; }
        public Dictionary<string, string> CodePaths { get; private set; }
        public Dictionary<string, string> FormattingPaths { get; private set; }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ClientResources.Register(this, CodePaths.Values.Concat(ClientResources.Names<ClientScriptAttribute>(GetType())),
                FormattingPaths.Values.Concat(ClientResources.Names<ClientCssAttribute>(GetType())));
        }
    }

    public class PanelInternal : WebControl
    {
        public PanelInternal() : base(HtmlTextWriterTag.Div) { }

        public string ControlID { get { return ID; } set { ID = value; } }
    }

    public class DropDownListInternal : WebControl
    {
        public DropDownListInternal() : base(HtmlTextWriterTag.Select) { }

        public string ControlID { get { return ID; } set { ID = value; } }
    }

    public class TextBoxInternal : WebControl
    {
        public TextBoxInternal() : base(HtmlTextWriterTag.Input) { }

        public string ControlID { get { return ID; } set { ID = value; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, ID);
            base.AddAttributesToRender(writer);
        }
    }
}

namespace SourceCode.Forms.Web.Controls
{
    /// <summary>A panel whose content template is instantiated inside it.</summary>
    public class Panel : WebControl
    {
        public enum Behaviors
        {
            None,
            Scroll
        }

        public Panel() : base(HtmlTextWriterTag.Div) { }

        public Behaviors Behavior { get; set; }
        public ITemplate Content { get; set; }

        protected override void CreateChildControls()
        {
            if (Content != null)
                Content.InstantiateIn(this);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, Behavior == Behaviors.Scroll ? "panel scroll" : "panel");
            base.AddAttributesToRender(writer);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            EnsureChildControls();
            base.Render(writer);
        }
    }

    /// <summary>A labelled field: the label, then the field's controls.</summary>
    public class FormField : WebControl
    {
        public FormField() : base(HtmlTextWriterTag.Div) { }

        public string Text { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "form-field");
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Label);
            writer.WriteEncodedText(Text ?? "");
            writer.RenderEndTag();
            base.RenderContents(writer);
        }
    }

    /// <summary>A text box with a button that opens a picker.</summary>
    public class LookupBox : WebControl
    {
        public LookupBox() : base(HtmlTextWriterTag.Input) { }

        public string ButtonID { get; set; }
        public string Icon { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "lookup-box");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            base.Render(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ButtonID);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "lookup-box-button icon-" + (Icon ?? "none"));
            writer.RenderBeginTag(HtmlTextWriterTag.Button);
            writer.Write("...");
            writer.RenderEndTag();
            writer.RenderEndTag();
        }
    }
}
