using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace VelbeDor.Updater.AppStatus
{
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class ApplicationStatusSoapClient :
        ClientBase<ApplicationStatusSoap>, ApplicationStatusSoap
    {
        public ApplicationStatusSoapClient(Binding binding,
                                           EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }


        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetLatestAppVersionResponse ApplicationStatusSoap.GetLatestAppVersion(GetLatestAppVersionRequest request)
        {
            return this.Channel.GetLatestAppVersion(request);
        }


        [EditorBrowsable(EditorBrowsableState.Advanced)]
        PostAnalyticsResponse ApplicationStatusSoap.PostAnalytics(PostAnalyticsRequest request)
        {
            return this.Channel.PostAnalytics(request);
        }


        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetExternalIPResponse ApplicationStatusSoap.GetExternalIP(GetExternalIPRequest request)
        {
            return this.Channel.GetExternalIP(request);
        }


        [EditorBrowsable(EditorBrowsableState.Advanced)]
        SendUpdateInformationResponse ApplicationStatusSoap.SendUpdateInformation(SendUpdateInformationRequest request)
        {
            return this.Channel.SendUpdateInformation(request);
        }


        /// <summary>Reports the outcome of an update.</summary>
        /// <returns>true when the service recorded it.</returns>
        public bool SendUpdateInformation(string appName, string machineName,
                                          string fromVersion, string toVersion,
                                          bool success, string osInfo, string log)
        {
            SendUpdateInformationRequest inValue = new SendUpdateInformationRequest();
            inValue.Body = new SendUpdateInformationRequestBody();
            inValue.Body.appName = appName;
            inValue.Body.machineName = machineName;
            inValue.Body.fromVersion = fromVersion;
            inValue.Body.toVersion = toVersion;
            inValue.Body.success = success;
            inValue.Body.osInfo = osInfo;
            inValue.Body.log = log;
            return ((ApplicationStatusSoap)(this)).SendUpdateInformation(
                inValue).Body.SendUpdateInformationResult;
        }
    }


    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = true, WrapperName = "GetLatestAppVersion", WrapperNamespace = "http://www.sytatra.net/webservices/20090601")]
    public partial class GetLatestAppVersionRequest
    {
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = true, WrapperName = "GetLatestAppVersionResponse", WrapperNamespace = "http://www.sytatra.net/webservices/20090601")]
    public partial class GetLatestAppVersionResponse
    {
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = true, WrapperName = "PostAnalytics", WrapperNamespace = "http://www.sytatra.net/webservices/20090601")]
    public partial class PostAnalyticsRequest
    {
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = true, WrapperName = "PostAnalyticsResponse", WrapperNamespace = "http://www.sytatra.net/webservices/20090601")]
    public partial class PostAnalyticsResponse
    {
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = true, WrapperName = "GetExternalIP", WrapperNamespace = "http://www.sytatra.net/webservices/20090601")]
    public partial class GetExternalIPRequest
    {
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = true, WrapperName = "GetExternalIPResponse", WrapperNamespace = "http://www.sytatra.net/webservices/20090601")]
    public partial class GetExternalIPResponse
    {
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class SendUpdateInformationRequest
    {
        [MessageBodyMember(Name = "SendUpdateInformation", Namespace = "http://www.sytatra.net/webservices/20090601", Order = 0)]
        public SendUpdateInformationRequestBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.sytatra.net/webservices/20090601")]
    public partial class SendUpdateInformationRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string appName;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string machineName;

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string fromVersion;

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public string toVersion;

        [DataMember(Order = 4)]
        public bool success;

        [DataMember(EmitDefaultValue = false, Order = 5)]
        public string osInfo;

        [DataMember(EmitDefaultValue = false, Order = 6)]
        public string log;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class SendUpdateInformationResponse
    {
        [MessageBodyMember(Name = "SendUpdateInformationResponse", Namespace = "http://www.sytatra.net/webservices/20090601", Order = 0)]
        public SendUpdateInformationResponseBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.sytatra.net/webservices/20090601")]
    public partial class SendUpdateInformationResponseBody
    {
        [DataMember(Order = 0)]
        public bool SendUpdateInformationResult;
    }
}
