/*
 * Exposes brand operations as a service object. Each method reads its inputs from this instance's
 * properties, which the platform fills before the call. It then builds a new DocuSignAPIHelper
 * configured from the same seven ServiceConfiguration settings plus the parent service name, and
 * calls one helper method. Outputs such as BrandID and Status are written back onto the instance,
 * which the method returns. Calls share no helper, only the instance's own fields. Text setters
 * trim their input, while the image properties store values unchanged.
 */
namespace Obvabex.Services.DocuSignAPI.Data
{
    using System;
    using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using Obvabex.Services.DocuSignAPIHelper;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;



    #region Service Instance

    /// <summary>
    /// Registered as the AccountBrands service object: the platform sets ServiceConfiguration and
    /// the input properties on an instance, invokes one method marked with Method, and reads the
    /// listed return properties from the instance that method returns.
    /// </summary>
    [ServiceObject("AccountBrands", "AccountBrands", "AcountBands Service Object provide methods to work with DocuSign AcountBands")]
    class AccountBrandsObject
    {
        #region Service Instance members

        ///<summary>
        /// Service configuration object
        ///</summary>
        ServiceConfiguration _serviceConfig;

        /// <summary>
        /// Backing fields start as empty strings, so a property the caller never sets reads as ""
        /// rather than null; setters still store null when given null.
        /// </summary>
        private string brand_id = "";
        private string brand_name = "";
        private string status = "";
        private string sender_name = "";
        private string contact_name = "";
        private string button_background_color = "";
        private string button_text_color = "";
        private string header_background_color = "";
        private string header_text_color = "";
        private string primary = "";
        private string secondary = "";
        private string email = "";



        #endregion

        #region Service Instance properties

        ///<summary>
        /// Service configuration object
        ///</summary>
        public ServiceConfiguration ServiceConfiguration
        {
            get { return _serviceConfig; }
            // Must be set before any service method runs, since every method indexes it for
            // connection settings and reads its Parent.Name.
            set { _serviceConfig = value; }
        }

        #endregion

            #region Service Instance constructor

        ///<summary>
        /// Service instance constructor
        ///</summary>
        public AccountBrandsObject()
        {
        }
        #endregion

        #region Service Methods

        ///<summary>
        ///Method for create brand
        ///</summary>
        ///<param name="brand_name">A brand name</param>
        ///<param name="brandId">Brand Id</param>
        ///<param name="status">Status</param>
        [Method("Create Brand", MethodType.Execute, "Create Brand", "Create Brand", new string[] { "BrandName" }, new string[] { "BrandName" }, new string[] { "BrandID", "Status" })]
        
        public AccountBrandsObject CreateBrand()
        {
            // These initial values are never read: out arguments are always assigned by the callee
            // before it returns normally.
            string brandId = "";
            string status = "";
            DocuSignAPIHelper  helper = new DocuSignAPIHelper();
            // The settings are passed by position in this order: host name, host port, base URL,
            // integration key, user ID, authentication service URI and key file path, then the
            // parent name. The same call is repeated in all five methods, so a change to the
            // helper's parameter list must be made in each.
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(),
                ServiceConfiguration["K2 Host Port"].ToString(), ServiceConfiguration["Base Url"].ToString(),
                ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
                ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // Only the already trimmed name is passed, so this path sends none of the color
            // settings that CreateAccountBrand passes.
            helper.CreateBrand(BrandName, out brandId, out status);
            // Assigning through the BrandID setter trims the returned id; Status is stored exactly
            // as returned.
            BrandID = brandId;
            Status = status;
            // Returning this lets the platform read BrandID and Status, the declared return
            // properties.
            return this;
        }

        ///<summary>
        ///Method for create a brand with custom branding
        ///</summary>
        ///<param name="brand_name">A brand name</param>
        ///<param name="ButtonBackgroundColor">Button background color</param>
        ///<param name="ButtonTextColor">Button Text color</param>
        ///<param name="HeaderBackgroundColor">Header background color</param>
        ///<param name="HeaderTextColor">Header text color</param>
        ///<param name="brandId">Brand Id</param>
        ///<param name="status">Status</param>
        [Method("Create Account Brand", MethodType.Execute, "Create Account Brand", "Create Account Brand", new string[] { "BrandName" }, new string[] { "BrandName", "ButtonBackgroundColor", "ButtonTextColor", "HeaderBackgroundColor", "HeaderTextColor" }, new string[] { "BrandID", "Status" })]

        public AccountBrandsObject CreateAccountBrand()
        {
            string brandId = "";
            string status = "";
            DocuSignAPIHelper helper = new DocuSignAPIHelper();
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(),
                ServiceConfiguration["K2 Host Port"].ToString(), ServiceConfiguration["Base Url"].ToString(),
                ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
                ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // The four colors are optional inputs and are passed as stored: trimmed if non-empty,
            // otherwise "" or null.
            helper.CreateAccountBrand(BrandName,ButtonBackgroundColor, ButtonTextColor, HeaderBackgroundColor, HeaderTextColor, out brandId, out status);
            BrandID = brandId;
            Status = status;
            return this;
        }

        ///<summary>
        ///Method for deleting an Brand
        ///</summary>
        ///<param name="brand_id">A brand Id</param>
        ///<param name="status">Status</param>
        [Method("Delete Account Brand", MethodType.Execute, "Delete Account Brand", "Delete Account Brand", new string[] { "BrandID" }, new string[] { "BrandID" }, new string[] { "Status" })]

        public AccountBrandsObject DeleteAccountBrand()
        {
            string status = "";
            DocuSignAPIHelper helper = new DocuSignAPIHelper();
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(),
    ServiceConfiguration["K2 Host Port"].ToString(), ServiceConfiguration["Base Url"].ToString(),
    ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
    ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
    ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // Status is whatever the helper reports; BrandID keeps the caller's trimmed value on
            // the returned object.
            helper.DeleteAccountBrand(BrandID,out status);
            Status = status;
            return this;
        }

        ///<summary>
        ///Method for updating an Brand Logo
        ///</summary>
        ///<param name="brand_id">A brand Id</param>
        ///<param name="primary">base64 encoded image content, primary image</param>
        ///<param name="secondary">base64 encoded image content, secondary image</param>
        ///<param name="email">base64 encoded image content, email image</param>
        ///<param name="status">Status</param>
        [Method("Update Brand Logo", MethodType.Execute, "Update Brand Logo", "Update Brand Logo", new string[] { "BrandID" }, new string[] { "BrandID", "Primary", "Secondary", "Email" }, new string[] { "Status" })]

        public AccountBrandsObject UpdateBrandLogo()
        {
            DocuSignAPIHelper helper = new DocuSignAPIHelper();
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(),
    ServiceConfiguration["K2 Host Port"].ToString(), ServiceConfiguration["Base Url"].ToString(),
    ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
    ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
    ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // The check runs after configuration but before the helper call, so a request with all
            // three images null or empty fails here. Any one image is enough, and the others are
            // passed on as they are.
            if (String.IsNullOrEmpty(Primary) && String.IsNullOrEmpty(Secondary) && String.IsNullOrEmpty(Email))
            {
                throw new Exception("Provide at least one logo");
            }
            helper.UpdateBrandLogo(BrandID, Primary,Secondary,Email);
            // A fixed string rather than a helper result; it is reached only if UpdateBrandLogo
            // returns without throwing.
            Status = "Updated";
            return this;
        }

        ///<summary>
        ///Method for updating a brand email resources
        ///</summary>
        ///<param name="brand_id">A brand Id</param>
        ///<param name="sender_name">A sender name</param>
        ///<param name="contact_name">A contact name</param>
        ///<param name="status">Status</param>
        [Method("Update Email Resource Sender", MethodType.Execute, "Update Email Resource Sender", "Update Email Resource Sender", new string[] { "BrandID", "SenderName", "ContactName" }, new string[] { "BrandID", "SenderName", "ContactName" }, new string[] { "Status"})]
        public AccountBrandsObject UpdateEmailResourceSender()
        {
            // The template is read from a resource embedded in this assembly under this manifest
            // name; if the name does not match, GetManifestResourceStream returns null and the
            // StreamReader constructor throws.
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var reader = new StreamReader(assembly.GetManifestResourceStream("Obvabex.Services.DocuSignAPI.Resources.DefaultEmailBrand.txt"));
            String emailContent = reader.ReadToEnd();
            reader.Dispose();
            //REGEX for identifying submitter
            string submitterRegex = @"(<span class=""Submitter"">).*?(</span>)";
            //REGEX for identifying recipient
            string recipientRegex = @"(<span class=""Recipient"">).*?(</span>)";

            //REGEX part
            Regex regexSubmitter = new Regex(submitterRegex);
            // Both patterns are lazy, so each match ends at the first closing span after its
            // opening tag; since '.' excludes newlines, a span whose content crosses a line break
            // is not matched and stays unchanged.
            Regex regexRecipient = new Regex(recipientRegex);
            // Names are HTML-encoded before insertion, so markup in a name appears as text, for
            // example "A&B" becomes "A&amp;B".
            string submitPart = "<span class=\"Submitter\">" + System.Net.WebUtility.HtmlEncode(SenderName) + "</span>";
            // For example, SenderName "Ann" gives <span class="Submitter">Ann</span>, which
            // replaces every Submitter span whatever text it held.
            string recipientPart = "<span class=\"Recipient\">" + System.Net.WebUtility.HtmlEncode(ContactName) + "</span>";
            // An empty template skips replacement but is still sent to the helper below.
            if (emailContent.Length > 0)
            {
                // A MatchEvaluator is used instead of a replacement string so the inserted text
                // stays literal: with a string replacement, a name such as "$1" would expand to
                // the captured opening tag.
                emailContent = regexRecipient.Replace(emailContent, m => recipientPart);
                emailContent = regexSubmitter.Replace(emailContent, m => submitPart);
            }
            DocuSignAPIHelper helper = new DocuSignAPIHelper();
            helper.SetConfiguration(ServiceConfiguration["K2 Host Name"].ToString(),
                ServiceConfiguration["K2 Host Port"].ToString(), ServiceConfiguration["Base Url"].ToString(),
                ServiceConfiguration["Integration Key"].ToString(), ServiceConfiguration["User ID"].ToString(),
                ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                ServiceConfiguration["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // Unlike UpdateBrandLogo, the status here comes from the helper's return value.
            Status = helper.UpdateEmailResourceSender(BrandID,emailContent);
            return this;
        }

        #endregion

        #region Service Properties

        ///<summary>
        ///Class Variable - Header Text Color
        ///</summary>
        [Property("HeaderTextColor", SoType.Text, "Header Text Color", "Header Text Color")]
        public string HeaderTextColor
        {
            get { return header_text_color; }
            set
            {
                header_text_color = value;
                // Null stays null and "" stays ""; other values are trimmed, so "  #FFFFFF "
                // becomes "#FFFFFF" and whitespace-only input becomes "".
                if (!string.IsNullOrEmpty(value)) { header_text_color = value.Trim(); }
            }
        }

        ///<summary>
        ///Class Variable - Header Background Color
        ///</summary>
        [Property("HeaderBackgroundColor", SoType.Text, "Header Background Color", "Header Background Color")]
        public string HeaderBackgroundColor
        {
            get { return header_background_color; }
            set
            {
                header_background_color = value;
                // Follows the same trimming rule as HeaderTextColor.
                if (!string.IsNullOrEmpty(value)) { header_background_color = value.Trim(); }
            }
        }

        ///<summary>
        ///Class Variable - Button Text Color
        ///</summary>
        [Property("ButtonTextColor", SoType.Text, "Button Text Color", "Button Text Color")]
        public string ButtonTextColor
        {
            get { return button_text_color; }
            set
            {
                button_text_color = value;
                if (!string.IsNullOrEmpty(value)) { button_text_color = value.Trim(); }
            }
        }

        ///<summary>
        ///Class Variable - Button Background Color
        ///</summary>
        [Property("ButtonBackgroundColor", SoType.Text, "Button Background Color", "Button Background Color")]
        public string ButtonBackgroundColor
        {
            get { return button_background_color; }
            set
            {
                button_background_color = value;
                if (!string.IsNullOrEmpty(value)) { button_background_color = value.Trim(); }
            }
        }

        ///<summary>
        ///Class Variable - Email
        ///</summary>
        [Property("Email", SoType.Image, "Email", "Email")]
        public string Email
        {
            get { return email; }
            // Image values are stored without trimming, unlike the text properties;
            // UpdateBrandLogo treats null and "" alike as absent.
            set { email = value; }
        }

        ///<summary>
        ///Class Variable - secondary
        ///</summary>
        [Property("Secondary", SoType.Image, "Secondary", "Secondary")]
        public string Secondary
        {
            get { return secondary; }
            set { secondary = value; } 
        } 

        ///<summary>
        ///Class Variable - primary
        ///</summary>
        [Property("Primary", SoType.Image, "Primary", "Primary")]
        public string Primary
        {
            get { return primary; }
            set { primary = value; }
        }

        ///<summary>
        ///Class Variable - Brand Name
        ///</summary>
        [Property("BrandName", SoType.Text, "BrandName", "BrandName")]
        public string BrandName
        {
            get { return brand_name; }
            set
            {
                // Trims before storing, which gives the same result as the color setters written
                // in another form.
                if (!string.IsNullOrEmpty(value)) { value = value.Trim(); }
                brand_name = value;
            }
        }
        ///<summary>
        ///Class Variable - Brand Id
        ///</summary>
        [Property("BrandID", SoType.Text, "BrandID", "BrandID")]
        public string BrandID
        {
            get { return brand_id; }
            set {
                // Trimming also applies to ids written back from helper results, not only to
                // caller input.
                if (!string.IsNullOrEmpty(value)) { value = value.Trim(); }
                brand_id = value; }
        }

        ///<summary>
        ///Class Variable - Status
        ///</summary>
        [Property("Status", SoType.Text, "Status", "Status")]
        public string Status
        {
            get { return status; }
            // Not trimmed; it holds the helper's status text or the fixed "Updated".
            set { status = value; }
        }

        /// <summary>
        /// A required input of UpdateEmailResourceSender; it is trimmed here, then HTML-encoded
        /// into the Submitter span.
        /// </summary>
        [Property("SenderName", SoType.Text, "SenderName", "SenderName")]
        public string SenderName
        {
            get { return sender_name; }
            set
            {
                if (!string.IsNullOrEmpty(value)) { value = value.Trim(); }
                sender_name = value;
            }
        }

        /// <summary>
        /// ContactName fills the Recipient span, not the Submitter span.
        /// </summary>
        [Property("ContactName", SoType.Text, "ContactName", "ContactName")]
        public string ContactName
        {
            get { return contact_name; }
            set
            {
                if (!string.IsNullOrEmpty(value)) { value = value.Trim(); }
                contact_name = value;
            }
        }
        #endregion
    }
    #endregion
}
