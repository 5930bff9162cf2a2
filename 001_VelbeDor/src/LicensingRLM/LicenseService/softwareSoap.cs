using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace VelbeDor.LicensingRLM.LicenseService
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://www.velbedor.example/software/", ConfigurationName = "LicenseService.softwareSoap")]
    public interface softwareSoap
    {
        [OperationContract(Action = "http://www.velbedor.example/software/GetAuthCodeType", ReplyAction = "*")]
        GetAuthCodeTypeResponse GetAuthCodeType(GetAuthCodeTypeRequest request);

        [OperationContract(Action = "http://www.velbedor.example/software/GetAuthCodeData", ReplyAction = "*")]
        GetAuthCodeDataResponse GetAuthCodeData(GetAuthCodeDataRequest request);

        [OperationContract(Action = "http://www.velbedor.example/software/Authorize", ReplyAction = "*")]
        AuthorizeResponse Authorize(AuthorizeRequest request);

        [OperationContract(Action = "http://www.velbedor.example/software/RequiresUpgradeProcess", ReplyAction = "*")]
        RequiresUpgradeProcessResponse RequiresUpgradeProcess(RequiresUpgradeProcessRequest request);

        [OperationContract(Action = "http://www.velbedor.example/software/CanUpgrade", ReplyAction = "*")]
        CanUpgradeResponse CanUpgrade(CanUpgradeRequest request);

        [OperationContract(Action = "http://www.velbedor.example/software/CanUpgradeSKU", ReplyAction = "*")]
        CanUpgradeSKUResponse CanUpgradeSKU(CanUpgradeSKURequest request);

        [OperationContract(Action = "http://www.velbedor.example/software/Upgrade", ReplyAction = "*")]
        UpgradeResponse Upgrade(UpgradeRequest request);
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class GetAuthCodeTypeRequest
    {
        [MessageBodyMember(Name = "GetAuthCodeType", Namespace = "http://www.velbedor.example/software/", Order = 0)]
        public GetAuthCodeTypeRequestBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class GetAuthCodeTypeRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string AuthCode;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class GetAuthCodeTypeResponse
    {
        [MessageBodyMember(Name = "GetAuthCodeTypeResponse", Namespace = "http://www.velbedor.example/software/", Order = 0)]
        public GetAuthCodeTypeResponseBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class GetAuthCodeTypeResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string GetAuthCodeTypeResult;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class GetAuthCodeDataRequest
    {
        [MessageBodyMember(Name = "GetAuthCodeData", Namespace = "http://www.velbedor.example/software/", Order = 0)]
        public GetAuthCodeDataRequestBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class GetAuthCodeDataRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string AuthCode;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class GetAuthCodeDataResponse
    {
        [MessageBodyMember(Name = "GetAuthCodeDataResponse", Namespace = "http://www.velbedor.example/software/", Order = 0)]
        public GetAuthCodeDataResponseBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class GetAuthCodeDataResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public AuthData GetAuthCodeDataResult;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class AuthorizeRequest
    {
        [MessageBodyMember(Name = "Authorize", Namespace = "http://www.velbedor.example/software/", Order = 0)]
        public AuthorizeRequestBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class AuthorizeRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string AuthCode;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string HostName;

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string FlexID;

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public string UserInfo;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class AuthorizeResponse
    {
        [MessageBodyMember(Name = "AuthorizeResponse", Namespace = "http://www.velbedor.example/software/", Order = 0)]
        public AuthorizeResponseBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class AuthorizeResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public AuthResponse AuthorizeResult;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class RequiresUpgradeProcessRequest
    {
        [MessageBodyMember(Name = "RequiresUpgradeProcess", Namespace = "http://www.velbedor.example/software/", Order = 0)]
        public RequiresUpgradeProcessRequestBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class RequiresUpgradeProcessRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string code;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class RequiresUpgradeProcessResponse
    {
        [MessageBodyMember(Name = "RequiresUpgradeProcessResponse", Namespace = "http://www.velbedor.example/software/", Order = 0)]
        public RequiresUpgradeProcessResponseBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class RequiresUpgradeProcessResponseBody
    {
        [DataMember(Order = 0)]
        public bool RequiresUpgradeProcessResult;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class CanUpgradeRequest
    {
        [MessageBodyMember(Name = "CanUpgrade", Namespace = "http://www.velbedor.example/software/", Order = 0)]
        public CanUpgradeRequestBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class CanUpgradeRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string newCode;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string prevCode;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class CanUpgradeResponse
    {
        [MessageBodyMember(Name = "CanUpgradeResponse", Namespace = "http://www.velbedor.example/software/", Order = 0)]
        public CanUpgradeResponseBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class CanUpgradeResponseBody
    {
        [DataMember(Order = 0)]
        public bool CanUpgradeResult;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class CanUpgradeSKURequest
    {
        [MessageBodyMember(Name = "CanUpgradeSKU", Namespace = "http://www.velbedor.example/software/", Order = 0)]
        public CanUpgradeSKURequestBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class CanUpgradeSKURequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string SKU;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string prevCode;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class CanUpgradeSKUResponse
    {
        [MessageBodyMember(Name = "CanUpgradeSKUResponse", Namespace = "http://www.velbedor.example/software/", Order = 0)]
        public CanUpgradeSKUResponseBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class CanUpgradeSKUResponseBody
    {
        [DataMember(Order = 0)]
        public int CanUpgradeSKUResult;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class UpgradeRequest
    {
        [MessageBodyMember(Name = "Upgrade", Namespace = "http://www.velbedor.example/software/", Order = 0)]
        public UpgradeRequestBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class UpgradeRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string newCode;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string prevCode;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public partial class UpgradeResponse
    {
        [MessageBodyMember(Name = "UpgradeResponse", Namespace = "http://www.velbedor.example/software/", Order = 0)]
        public UpgradeResponseBody Body;
    }

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class UpgradeResponseBody
    {
        [DataMember(Order = 0)]
        public bool UpgradeResult;
    }

    /// <summary>What the service knows of an authorization code.</summary>
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class AuthData
    {
    }

    /// <summary>The answer to Authorize: on success, the licence text to write to the licence file.</summary>
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [DataContract(Namespace = "http://www.velbedor.example/software/")]
    public partial class AuthResponse
    {
        [DataMember(Order = 0)]
        public bool Success;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string Message;

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string License;
    }
}
