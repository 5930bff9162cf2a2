namespace Sytatra.Services.ApplicationStatus {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ApplicationStatusSoap", Namespace="http://www.sytatra.example/webservices/20090601")]
    public class ApplicationStatus : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetLatestAppVersionOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public ApplicationStatus() {
            this.Url = global::Sytatra.Services.Properties.Settings.Default.Sytatra_Services_ApplicationStatus_ApplicationStatus;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }

        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event GetLatestAppVersionCompletedEventHandler GetLatestAppVersionCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.sytatra.example/webservices/20090601/GetLatestAppVersion", RequestNamespace="http://www.sytatra.example/webservices/20090601", ResponseNamespace="http://www.sytatra.example/webservices/20090601", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AppVersion GetLatestAppVersion(string name, string installedVersion) {
            object[] results = this.Invoke("GetLatestAppVersion", new object[] {
                        name,
                        installedVersion});
            return ((AppVersion)(results[0]));
        }
        
        /// <remarks/>
        public void GetLatestAppVersionAsync(string name, string installedVersion) {
            this.GetLatestAppVersionAsync(name, installedVersion, null);
        }
        
        /// <remarks/>
        public void GetLatestAppVersionAsync(string name, string installedVersion, object userState) {
            if ((this.GetLatestAppVersionOperationCompleted == null)) {
                this.GetLatestAppVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLatestAppVersionOperationCompleted);
            }
            this.InvokeAsync("GetLatestAppVersion", new object[] {
                        name,
                        installedVersion}, this.GetLatestAppVersionOperationCompleted, userState);
        }
        
        private void OnGetLatestAppVersionOperationCompleted(object arg) {
            if ((this.GetLatestAppVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLatestAppVersionCompleted(this, new GetLatestAppVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.4927")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.sytatra.example/webservices/20090601")]
    public class AppVersion {
        
        private string versionField;
        
        private string nameField;
        
        private string urlField;
        
        private bool directDownloadField;
        
        /// <remarks/>
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
        
        /// <remarks/>
        public bool DirectDownload {
            get {
                return this.directDownloadField;
            }
            set {
                this.directDownloadField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
    public delegate void GetLatestAppVersionCompletedEventHandler(object sender, GetLatestAppVersionCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetLatestAppVersionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetLatestAppVersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public AppVersion Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((AppVersion)(this.results[0]));
            }
        }
    }
}
