using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace VelbeDor.LicensingRLM.LicenseService
{
    ///<summary>Defines the VelbeDor License Service for V2.1</summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class softwareSoapClient :
        ClientBase<softwareSoap>, softwareSoap
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="softwareSoapClient"/>
        /// class.
        /// </summary>
        public softwareSoapClient()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="softwareSoapClient"/>
        /// class.
        /// </summary>
        public softwareSoapClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="softwareSoapClient"/>
        /// class.
        /// </summary>
        public softwareSoapClient(string endpointConfigurationName,
                                  string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="softwareSoapClient"/>
        /// class.
        /// </summary>
        public softwareSoapClient(string endpointConfigurationName,
                                  EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="softwareSoapClient"/>
        /// class.
        /// </summary>
        public softwareSoapClient(Binding binding,
                                  EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetAuthCodeTypeResponse softwareSoap.GetAuthCodeType(
            GetAuthCodeTypeRequest request)
        {
            return this.Channel.GetAuthCodeType(request);
        }

        /// <summary>Gets the type of the authorization code.</summary>
        /// <param name="AuthCode">The authorization code.</param>
        /// <returns>Type of the authorization code.</returns>
        public string GetAuthCodeType(string AuthCode)
        {
            GetAuthCodeTypeRequest inValue = new GetAuthCodeTypeRequest();
            inValue.Body = new GetAuthCodeTypeRequestBody();
            inValue.Body.AuthCode = AuthCode;
            return ((softwareSoap)(this)).GetAuthCodeType(
                inValue).Body.GetAuthCodeTypeResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetAuthCodeDataResponse softwareSoap.GetAuthCodeData(
            GetAuthCodeDataRequest request)
        {
            return this.Channel.GetAuthCodeData(request);
        }

        /// <summary>Gets the authorization code data.</summary>
        /// <param name="AuthCode">The authorization code.</param>
        /// <returns>Authorization data of the specified code.</returns>
        public AuthData GetAuthCodeData(string AuthCode)
        {
            GetAuthCodeDataRequest inValue = new GetAuthCodeDataRequest();
            inValue.Body = new GetAuthCodeDataRequestBody();
            inValue.Body.AuthCode = AuthCode;
            return ((softwareSoap)(this)).GetAuthCodeData(
                inValue).Body.GetAuthCodeDataResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        AuthorizeResponse softwareSoap.Authorize(AuthorizeRequest request)
        {
            return this.Channel.Authorize(request);
        }

        /// <summary>Authorize the specified parameters.</summary>
        /// <param name="AuthCode">The authorization code.</param>
        /// <param name="HostName">Name of the host where the authorization is
        /// coming from.</param>
        /// <param name="FlexID">The FlexID of the machine requestion the
        /// authorization.</param>
        /// <param name="UserInfo">The user information of the user requestion
        /// the authorization.</param>
        /// <returns>The AuthResponse.</returns>
        public AuthResponse Authorize(string AuthCode,
                                      string HostName,
                                      string FlexID,
                                      string UserInfo)
        {
            AuthorizeRequest inValue = new AuthorizeRequest();
            inValue.Body = new AuthorizeRequestBody();
            inValue.Body.AuthCode = AuthCode;
            inValue.Body.HostName = HostName;
            inValue.Body.FlexID = FlexID;
            inValue.Body.UserInfo = UserInfo;
            return ((softwareSoap)(this)).Authorize(
                inValue).Body.AuthorizeResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        RequiresUpgradeProcessResponse softwareSoap.RequiresUpgradeProcess(
                        RequiresUpgradeProcessRequest request)
        {
            return this.Channel.RequiresUpgradeProcess(request);
        }

        /// <summary>Determines whether given code requires upgrade process.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns>
        ///   <c>true</c> if [requires upgrade process] [the specified code];
        ///   otherwise, <c>false</c>.
        /// </returns>
        public bool RequiresUpgradeProcess(string code)
        {
            RequiresUpgradeProcessRequest inValue =
                new RequiresUpgradeProcessRequest();
            inValue.Body = new RequiresUpgradeProcessRequestBody();
            inValue.Body.code = code;
            return ((softwareSoap)(this)).RequiresUpgradeProcess(
                inValue).Body.RequiresUpgradeProcessResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CanUpgradeResponse softwareSoap.CanUpgrade(CanUpgradeRequest request)
        {
            return this.Channel.CanUpgrade(request);
        }

        /// <summary>Verifies possible upgrade.</summary>
        /// <param name="newCode">The new code.</param>
        /// <param name="prevCode">The previous code.</param>
        /// <returns>
        ///   <c>true</c> if [code can be upgraded] [the specified new code];
        ///   otherwise, <c>false</c>.
        /// </returns>
        public bool CanUpgrade(string newCode, string prevCode)
        {
            CanUpgradeRequest inValue = new CanUpgradeRequest();
            inValue.Body = new CanUpgradeRequestBody();
            inValue.Body.newCode = newCode;
            inValue.Body.prevCode = prevCode;
            return ((softwareSoap)(this)).CanUpgrade(
                inValue).Body.CanUpgradeResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CanUpgradeSKUResponse softwareSoap.CanUpgradeSKU(
            CanUpgradeSKURequest request)
        {
            return this.Channel.CanUpgradeSKU(request);
        }

        ///<summary>Verifies the SKU upgrade.</summary>
        ///<param name="SKU">The SKU we want to get to from the prevCode.
        /// </param>
        ///<param name="prevCode">The previous code we're trying to upgrade
        /// from.</param>
        ///<returns>The result reported by the service.</returns>
        public int CanUpgradeSKU(string SKU, string prevCode)
        {
            CanUpgradeSKURequest inValue = new CanUpgradeSKURequest();
            inValue.Body = new CanUpgradeSKURequestBody();
            inValue.Body.SKU = SKU;
            inValue.Body.prevCode = prevCode;
            return ((softwareSoap)(this)).CanUpgradeSKU(
                inValue).Body.CanUpgradeSKUResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        UpgradeResponse softwareSoap.Upgrade(UpgradeRequest request)
        {
            return this.Channel.Upgrade(request);
        }

        /// <summary>Performs upgrade from previous to new code.</summary>
        /// <param name="newCode">The new code.</param>
        /// <param name="prevCode">The previous code.</param>
        /// <returns>true if upgrade succeed, false otherwise.</returns>
        public bool Upgrade(string newCode, string prevCode)
        {
            UpgradeRequest inValue = new UpgradeRequest();
            inValue.Body = new UpgradeRequestBody();
            inValue.Body.newCode = newCode;
            inValue.Body.prevCode = prevCode;
            return ((softwareSoap)(this)).Upgrade(
                inValue).Body.UpgradeResult;
        }
    }
}
