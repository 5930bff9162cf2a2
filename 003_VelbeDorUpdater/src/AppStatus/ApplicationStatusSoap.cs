namespace VelbeDor.Updater.AppStatus {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.sytatra.net/webservices/20090601", ConfigurationName="AppStatus.ApplicationStatusSoap")]
    public interface ApplicationStatusSoap {
        [System.ServiceModel.OperationContractAttribute(Action="http://www.sytatra.net/webservices/20090601/GetLatestAppVersion", ReplyAction="*")]
        GetLatestAppVersionResponse GetLatestAppVersion(GetLatestAppVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.sytatra.net/webservices/20090601/PostAnalytics", ReplyAction="*")]
        PostAnalyticsResponse PostAnalytics(PostAnalyticsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.sytatra.net/webservices/20090601/GetExternalIP", ReplyAction="*")]
        GetExternalIPResponse GetExternalIP(GetExternalIPRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.sytatra.net/webservices/20090601/SendUpdateInformation", ReplyAction="*")]
        SendUpdateInformationResponse SendUpdateInformation(SendUpdateInformationRequest request);
    }
}
