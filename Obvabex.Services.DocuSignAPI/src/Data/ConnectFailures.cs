/*
 * Exposes DocuSign Connect failure records as a K2 SmartObject service object with three methods:
 * Count, List and Retry. Each method builds a fresh DocuSignAPIHelper, passes it the same seven
 * service configuration values plus the parent service name, and makes one helper call. Count and
 * Retry write their answer into a property of the current instance and return that instance. List
 * turns each dictionary the helper returns into a new instance. ServiceConfiguration must be
 * assigned before any method runs, and its "Base Url" entry is the value that
 * DataConnector.GetConfiguration stores.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Collections.Generic;
using System;

namespace Obvabex.Services.DocuSignAPI.Data
{
    [ServiceObject("ConnectFailures", "ConnectFailures", "ConnectFailures Service Object provide methods to work with DocuSign Connect Failures")]
    class ConnectFailures
    {
        #region Declaration

        /// <summary>
        /// Holds the settings every method reads. Nothing in this class assigns it, so it stays
        /// null until set from outside, and any method called before then throws
        /// NullReferenceException.
        /// </summary>
        private ServiceConfiguration _serviceConfig;     

        /// <summary>
        /// Text fields start as empty strings rather than null. The DateTime and int fields start
        /// at their defaults, DateTime.MinValue and 0.
        /// </summary>
        private string accountId = "";
        private string envelopeId = "";
        private string subject = "";
        private DateTime created;
        private string userName = "";
        private string email = "";
        private string status = "";
        private DateTime lastTry;
        private int retryCount;
        private string error = "";
        private int connectId;
        private int failureId;
        private int totalRecords;
        /// <summary>
        /// Input of Retry only; Count and List never fill it.
        /// </summary>
        private string envelopeIds = "";
        /// <summary>
        /// Output of Retry only, holding whatever string the helper returns.
        /// </summary>
        private string result = "";

        #endregion

        #region Service Configuration
        public SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceConfiguration ServiceConfiguration
        {
            get
            {
                return _serviceConfig;
            }

            set
            {
                _serviceConfig = value;
            }
        }

        #endregion

        #region Available Fields

        [Property("AccountID", SoType.Text, "Account ID", "Account ID")]
        public string AccountID
        {
            get
            {
                return accountId;
            }
            set
            {
                // Stores the raw value first so that null or empty input is kept as it is; any
                // other value is replaced by a trimmed copy, so " abc " becomes "abc".
                accountId = value;
                if (!string.IsNullOrEmpty(value)) accountId = value.Trim();
            }
        }

        [Property("EnvelopeID", SoType.Text, "Envelope ID", "Envelope ID")]
        public string EnvelopeID
        {
            get
            {
                return envelopeId;
            }
            set
            {
                envelopeId = value;
                if (!string.IsNullOrEmpty(value)) envelopeId = value.Trim();
            }
        }

        [Property("Subject", SoType.Text, "Subject", "Subject")]
        public string Subject
        {
            get
            {
                return subject;
            }
            set
            {
                subject = value;
                if (!string.IsNullOrEmpty(value)) subject = value.Trim();
            }
        }

        [Property("Created", SoType.DateTime, "Created", "Created")]
        public DateTime Created
        {
            get
            {
                return created;
            }
            set
            {
                created = value;
            }
        }

        /// <summary>
        /// Unlike AccountID, EnvelopeID and Subject, this setter and the Status setter keep
        /// surrounding whitespace.
        /// </summary>
        [Property("UserName", SoType.Text, "User Name", "User Name")]
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }


        [Property("Status", SoType.Text, "Status", "Status")]
        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }


        [Property("LastTry", SoType.DateTime, "Last Try", "Last Try")]
        public DateTime LastTry
        {
            get
            {
                return lastTry;
            }
            set
            {
                lastTry = value;
            }
        }

        [Property("RetryCount", SoType.Number, "Retry Count", "Retry Count")]
        public int RetryCount
        {
            get
            {
                return retryCount;
            }
            set
            {
                retryCount = value;
            }
        }

        [Property("Error", SoType.Text, "Error", "Error")]
        public string Error
        {
            get
            {
                return error;
            }
            set
            {
                // Trims before storing, which gives the same result as the other trimming setters;
                // null and empty values are stored unchanged.
                if (!string.IsNullOrEmpty(value)) value = value.Trim();
                error = value;
            }
        }



        [Property("ConnectID", SoType.Number, "Connect ID", "Connect ID")]
        public int ConnectID
        {
            get
            {
                return connectId;
            }
            set
            {
                connectId = value;
            }
        }

        [Property("FailureID", SoType.Number, "Failure ID", "Failure ID")]
        public int FailureID
        {
            get
            {
                return failureId;
            }
            set
            {
                failureId = value;
            }
        }


        /// <summary>
        /// Filled only by Count; List leaves it at 0 on every record it builds.
        /// </summary>
        [Property("TotalRecords", SoType.Number, "Total Records", "Total Records")]
        public int TotalRecords
        {
            get
            {
                return totalRecords;
            }
            set
            {
                totalRecords = value;
            }
        }

		/// <summary>
		/// Read by Retry and passed to the helper as one string. The setter trims only the outer
		/// ends, so any spaces around the commas inside are kept.
		/// </summary>
		[Property("EnvelopeIDs", SoType.Text, "EnvelopeIDs", "Comma separated list of Envelope IDs")]
        public string EnvelopeIDs
		{
            get
            {
                return envelopeIds;
            }
            set
            {
                envelopeIds = value;
                if (!string.IsNullOrEmpty(value)) envelopeIds = value.Trim();
            }
        }

		[Property("Result", SoType.Text, "Result", "Result")]
        public string Result
		{
            get
            {
                return result;
            }
            set
            {
                result = value;
            }
        }

        #endregion

        /// <summary>
        /// List uses this parameterless constructor to build each record with an object
        /// initializer.
        /// </summary>
        public ConnectFailures()
        {

        }

        #region Methods

        /// <summary>
        /// DocuSign - Get Total Number Of Failures
        /// </summary>
        [Method("Count", MethodType.Read, "Count", "Count", new string[] { }, new string[] { }, new string[] { "TotalRecords" })]
        public ConnectFailures Count()
        {
            // A new helper is built on every call, so no helper state carries over between Count,
            // List and Retry.
            Obvabex.Services.DocuSignAPIHelper.DocuSignAPIHelper docuSignAPIHelperObject = new Obvabex.Services.DocuSignAPIHelper.DocuSignAPIHelper();
            // The helper receives the host name, port, "Base Url" value, integration key, user ID,
            // authentication service URI and private key path, in that order. It also receives the
            // name of the service instance that owns this configuration.
            docuSignAPIHelperObject.SetConfiguration(this.ServiceConfiguration["K2 Host Name"].ToString(),  this.ServiceConfiguration["K2 Host Port"].ToString(),
                                                               this.ServiceConfiguration["Base Url"].ToString(), this.ServiceConfiguration["Integration Key"].ToString(),
                                       this.ServiceConfiguration["User ID"].ToString(), this.ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                                       this.ServiceConfiguration ["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            
            // Only TotalRecords is set; every other property keeps whatever the caller passed, and
            // the same instance comes back as the single result row.
            this.TotalRecords = docuSignAPIHelperObject.GetConnectFailuresTotal();

            return this;
        }

        /// <summary>
        /// DocuSign - List of Failures
        /// </summary>
        [Method("List",MethodType.List,"List","List",new string[] { },new string[] { },
			new string [] {"AccountID","EnvelopeID","Subject","Created","UserName","Status","LastTry","RetryCount","Error","ConnectID","FailureID"})]
        public List<ConnectFailures> List()
        {
            // Starts empty, so a helper result with no dictionaries produces an empty list rather
            // than null.
            List<ConnectFailures> failures = new List<ConnectFailures>();
            
            Obvabex.Services.DocuSignAPIHelper.DocuSignAPIHelper docuSignAPIHelperObject = new Obvabex.Services.DocuSignAPIHelper.DocuSignAPIHelper();
            docuSignAPIHelperObject.SetConfiguration(this.ServiceConfiguration["K2 Host Name"].ToString(),  this.ServiceConfiguration["K2 Host Port"].ToString(),
                                                               this.ServiceConfiguration["Base Url"].ToString(), this.ServiceConfiguration["Integration Key"].ToString(),
                                       this.ServiceConfiguration["User ID"].ToString(), this.ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                                       this.ServiceConfiguration ["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // Each dictionary is one failure, keyed by lower-camel field names. Every key read
            // below must be present, or the indexer throws KeyNotFoundException and no list is
            // returned.
            List<Dictionary<string, string>> connectFailures = docuSignAPIHelperObject.GetConnectFailures();

            foreach (Dictionary<string, string> dicFailure in connectFailures)
            {
                // Strings go through the setters above. Dates and numbers are parsed with Convert,
                // which uses the current culture and turns a null string into DateTime.MinValue or
                // 0. For example, retryCount "3" becomes RetryCount 3, while an unparseable value
                // throws FormatException.
                ConnectFailures failure = new ConnectFailures()
                {
                    AccountID = dicFailure["accountId"],
                    EnvelopeID = dicFailure["envelopeId"],
                    Subject = dicFailure["subject"],
                    Created = Convert.ToDateTime(dicFailure["created"]),
                    UserName = dicFailure["userName"],
                    Status = dicFailure["status"],
                    LastTry = Convert.ToDateTime(dicFailure["lastTry"]),
                    RetryCount = Convert.ToInt32(dicFailure["retryCount"]),
                    Error = dicFailure["error"],
                    ConnectID = Convert.ToInt32(dicFailure["connectId"]),
                    FailureID = Convert.ToInt32(dicFailure["failureId"])
                };
                // Records keep the helper's order; TotalRecords, EnvelopeIDs and Result stay at
                // their defaults on each one.
                failures.Add(failure);
            }

            return failures;

        }

        /// <summary>
        /// DocuSign - Retry failures
        /// </summary>
        [Method("Retry", MethodType.Execute, "Retry", "Retry", new string[] { "EnvelopeIDs" }, new string[] { "EnvelopeIDs" }, new string[] { "Result" })]
        public ConnectFailures Retry()
        {
            Obvabex.Services.DocuSignAPIHelper.DocuSignAPIHelper docuSignAPIHelperObject = new Obvabex.Services.DocuSignAPIHelper.DocuSignAPIHelper();
            docuSignAPIHelperObject.SetConfiguration(this.ServiceConfiguration["K2 Host Name"].ToString(),  this.ServiceConfiguration["K2 Host Port"].ToString(),
                                                               this.ServiceConfiguration["Base Url"].ToString(), this.ServiceConfiguration["Integration Key"].ToString(),
                                       this.ServiceConfiguration["User ID"].ToString(), this.ServiceConfiguration["URI of the Authentication Service Instance"].ToString(),
                                       this.ServiceConfiguration ["RSA Private Key File Path"].ToString(), ServiceConfiguration.Parent.Name);
            // The method attribute makes EnvelopeIDs required input, and the helper's returned
            // string is handed back through Result on the same instance.
            this.Result = docuSignAPIHelperObject.RetryFailures(this.EnvelopeIDs);

            return this;
        }

        #endregion
    }
}
