namespace VelbeDor.License
{
    using VelbeDor.Licensing;
    using VelbeDor.Licensing.UI;
    using VelbeDor.LicensingRLM.Service;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows.Forms;

    /// <summary>
    /// Wraps LicenseManager checkout with a retry loop: on failure a registered callback or the
    /// troubleshooting dialog decides whether to try again or give up.
    /// </summary>
    public class LicenseHandlerUI
    {
        private string _lastSuccessfulFeature;
        private int[] _errorCodes;

        /// <summary>
        /// Store callbacks for various error codes.
        /// Example usage: developer wishes that when the effective daemon is not running, they
        /// will automatically try and start it up.  See the example project VelbeDor.LicenseSample_RLM for
        /// exact details on how to program this.
        /// </summary>
        private Dictionary<int, LicenseFailureCallback> _callbacks = new Dictionary<int, LicenseFailureCallback>();

        /// <summary>
        /// In the case where we query for every licensing error, store all of them in this dictionary.
        /// </summary>
        private Dictionary<string, List<int>> _errorCodesByFeature = new Dictionary<string, List<int>>();

        /// <summary>
        /// Constructor
        /// </summary>
        public LicenseHandlerUI()
        {
            this.HideNetworkLicense = false;
        }

        #region public members

        /// <summary>
        /// Get the last successful feature.
        /// If there are multiple features passed, then this will tell you which feature succeeded in getting a license.
        /// </summary>
        public string LastSuccessfulFeature
        {
            get
            {
                return this._lastSuccessfulFeature;
            }
        }

        /// <summary>
        /// Get the last error codes from attempting a feature checkout.
        /// </summary>
        public int[] ErrorCodes
        {
            get
            {
                return this._errorCodes;
            }
        }

        /// <summary>
        /// Return true to retry the checkout, false to make the checkout return false at once
        /// without showing the dialog.
        /// </summary>
        public delegate bool LicenseFailureCallback(int failureCode);

        public bool HideNetworkLicense { get; set; }

        /// <summary>
        /// Register an error callback, which will be invoked if a given error code occurs.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="callback"></param>
        public void RegisterErrorCallback(int code, LicenseFailureCallback callback)
        {
            // A second registration for the same code replaces the first, so each code has at most
            // one callback.
            if (_callbacks.ContainsKey(code)==true)
            {
                _callbacks[code] = callback;
            }
            else
            {
                _callbacks.Add(code, callback);
            }

        }

        /// <summary>
        /// Standard license checkout. Use this in standard UI based applications.
        /// </summary>
        /// <param name="module">Module license to checkout</param>
        /// <param name="version">Version specified in the license file</param>
        /// <param name="licFile">License file</param>
        ///             
        /// <returns></returns>
        public bool Checkout(string module, string version, string licFile)
        {
            LicenseHandle handle = null;
            return Checkout(module, version, licFile, out handle);
        }


        /// <summary>
        /// Standard license checkout. Use this in standard UI based applications.
        /// </summary>
        /// <param name="module">Module license to checkout</param>
        /// <param name="version">Version specified in the license file</param>
        /// <param name="licFile">License file</param>
        /// <param name="handle">(Hack on hack).  return back the handle we used so you can find out expiration and such</param>
        /// <returns></returns>
        public bool Checkout(string module, string version, string licFile, out LicenseHandle handle)
        {
            handle = null;

            // Dialogs are suppressed for the whole checkout so only this class shows UI; the
            // finally block always turns them back on, even after an exception.
            LicenseManager.SetDialogsSuppressed(true);
            try
            {

                var t = false;
                // Only the per-feature map is reset here; _errorCodes is overwritten on each
                // failed attempt instead.
                this.clearErrorCodes();
                // Loops until a checkout succeeds; every failure path either continues (retry) or
                // returns false, so the loop only ends with t true.
                while (t == false)
                {
                    t = LicenseManager.Checkout(module, version, licFile);
                    // The handle is fetched after every attempt, failed or not, so a failed -3
                    // checkout still exposes Options for the extension check below.
                    handle = LicenseManager.GetLastHandle();
                    if (t == true)
                    {
                        this._lastSuccessfulFeature = module;
                    }


                    if (t == false)
                    {
                        int errorCode = LicenseManager.GetLastError();
                        _errorCodes = new int[] { errorCode };

                        addErrorCode(module, errorCode);
                        // A registered callback takes priority over the dialog: when one exists
                        // the dialog is never shown for that attempt.
                        if (_callbacks.ContainsKey(errorCode) == true)
                        {
                            if (_callbacks[errorCode](errorCode) == true)
                            {
                                continue;
                            }
                            else
                            {
                                return false;
                            }
                        }

                        var _licenseErrorWin = new LicenseIssueAdvancedWin(errorCode, module, version, string.Empty, licFile);
                        if (this.HideNetworkLicense == true)
                        {
                            _licenseErrorWin.HideNetworkOption();
                        }

                        // For code -3 the dialog offers an extension, but only when the handle's
                        // options parse as extendable.
                        if (errorCode == -3 && handle != null)
                        {
                            //SPECIAL CASE: TIME IS RUNNING OUT BUT WE HAVE AN EXTENDABLE LICENSE                                                        
                            if (string.IsNullOrEmpty(handle.Options) == false)
                            {
                                // handle is of the form:
                                //    extension_products
                                // where products is a comma-separated list of products
                                //       e.g.  extension_electrical,mechanical

                                try
                                {
                                    // Any exception from parsing the options is swallowed so the
                                    // dialog still appears without the extend option.
                                    var l = LicenseClient.GetData(handle.Options);
                                    if (l.IsExtendable == true)
                                    {
                                        _licenseErrorWin.SetExtend(handle.Options);
                                    }
                                }
                                catch
                                {

                                }
                            }

                        }
                        _licenseErrorWin.ShowDialog();
                        // OK on the dialog means retry the checkout; any other result ends with
                        // false.
                        if (_licenseErrorWin.DialogResult == DialogResult.OK)
                        {
                            continue;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                return t;

            }
            catch (System.Exception  exc)
            {
                LicenseManager.WriteLog("A license exception occurred while trying to check out licenses: " + exc.GetType().Name + ": " + exc.Message);
                LicenseManager.WriteLog("Stack: " + exc.StackTrace);
                // -1001 marks an exception in the single-module checkout, distinct from the -1002
                // used by the multi-module checkout.
                this._errorCodes = new int[] { -1001 };
                return false;
            }
            finally
            {
                LicenseManager.SetDialogsSuppressed(false);
            }

        }


        /// <summary>
        /// Allows checking out any of the given modules passed as an argument.
        /// For example: if you want to check out "VelbeDor_C3D" or "VelbeDor_Bridge" you
        /// can use this method and pass both 'modules'.
        /// It will attempt to check out VelbeDor_C3d first, and then VelbeDor_Bridge if that fails.
        /// If it grabs VelbeDor_C3D, then 'LastSuccessfulFeature' will be set to 'VelbeDor_C3D'.
        /// </summary>
        /// <param name="modules">List of modules to try and check out</param>
        /// <param name="version">Version string to check.  Must match what's in the license file for the given module</param>
        /// <param name="licFile">license file to check out against</param>
        /// <returns></returns>
        public bool Checkout(string[] modules, string version, string licFile)
        {
            LicenseHandle handle = null;
            return Checkout(modules, version, licFile, out handle);
        }

        /// <summary>
        /// Allows checking out any of the given modules passed as an argument.
        /// </summary>
        /// <param name="modules">List of modules to try and check out</param>
        /// <param name="version">Version string to check.  Must match what's in the license file for the given module</param>
        /// <param name="licFile">license file to check out against</param>
        /// <param name="handle">(Hack on hack).  return back the handle we used so you can find out expiration and such</param>
        /// <returns></returns>
        public bool Checkout(string[] modules, string version, string licFile, out LicenseHandle handle)
        {
            // Defaults showUI to true.
            return Checkout(modules, version, licFile, true, out handle);
        }

        /// <summary>
        /// Allows checking out any of the given modules passed as an argument.
        /// </summary>
        /// <param name="modules">List of modules to try and check out</param>
        /// <param name="version">Version string to check.  Must match what's in the license file for the given module</param>
        /// <param name="licFile">license file to check out against</param>
        /// <param name="showUI">Show the license issue dialog when no module could be checked out</param>
        /// <param name="handle">(Hack on hack).  return back the handle we used so you can find out expiration and such</param>
        /// <returns></returns>
        public bool Checkout(string[] modules, string version, string licFile, bool showUI, out LicenseHandle handle)
        {
            handle = null;

            if (modules == null)
            {
                throw new ArgumentNullException("modules cannot be null");
            }
            if (modules.Length == 0)
            {
                throw new ArgumentException("modules cannot be empty!");
            }

            LicenseManager.SetDialogsSuppressed(true);

            // Declared outside the retry loop, so a retry appends to the earlier errors; the array
            // then grows by one entry per module per attempt.
            var errors = new List<int>();
            // Replaced by errors.ToArray() before any failure is reported, so this zero-filled
            // array is only seen while a checkout is in progress.
            this._errorCodes = new int[modules.Length];

            try
            {

                var t = false;
                while (t == false)
                {

                    // Modules are tried in array order and the first success wins, e.g. ["A","B"]
                    // with A failing and B succeeding leaves LastSuccessfulFeature "B".
                    foreach (var module in modules)
                    {

                        t = LicenseManager.Checkout(module, version, licFile);

                        if (t == true)
                        {
                            this._lastSuccessfulFeature = module;
                            handle = LicenseManager.GetLastHandle();
                            break;
                        }

                        var errorCode = LicenseManager.GetLastError();
                        errors.Add(errorCode);
                        addErrorCode(module, errorCode);
                        // After a full failed pass, handle is the one from the last module tried,
                        // which is what the -3 extension check reads.
                        handle = LicenseManager.GetLastHandle();
                    }


                    if (t == false)
                    {

                        _errorCodes = errors.ToArray();

                        // Only the first error code (that of the first module in the first pass)
                        // selects the callback.
                        int firstErrorCode = _errorCodes[0];

                        if (_callbacks.ContainsKey(firstErrorCode) == true)
                        {
                            if (_callbacks[firstErrorCode](firstErrorCode) == true)
                            {
                                continue;
                            }
                            else
                            {
                                return false;
                            }
                        }

                        if (showUI == true)
                        {
                            var _licenseErrorWin = new LicenseIssueAdvancedWin(errors.ToArray(), modules, version, string.Empty, licFile);
                            if (this.HideNetworkLicense == true)
                            {
                                _licenseErrorWin.HideNetworkOption();
                            }

                            if (_errorCodes.Contains(-3) == true && handle != null)
                            {
                                //SPECIAL CASE: TIME IS RUNNING OUT BUT WE HAVE AN EXTENDABLE LICENSE                                                        
                                if (string.IsNullOrEmpty(handle.Options) == false)
                                {
                                    // handle is of the form:
                                    //    extension_products
                                    // where products is a comma-separated list of products
                                    //       e.g.  extension_electrical,mechanical

                                    try
                                    {
                                        var l = LicenseClient.GetData(handle.Options);
                                        if (l.IsExtendable == true)
                                        {
                                            _licenseErrorWin.SetExtend(handle.Options);
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }

                            }
                            _licenseErrorWin.ShowDialog();
                            // OK on the dialog means retry the checkout; any other result ends
                            // with false.
                            if (_licenseErrorWin.DialogResult == DialogResult.OK)
                            {
                                continue;
                            }
                            return false;
                        }
                        else
                        {

                            return false;
                        }
                    }
                }


                return t;

            }
            catch (System.Exception exc)
            {
                LicenseManager.WriteLog("A licensingUI exception was encountered: " + exc.GetType().Name + ": " + exc.Message);
                LicenseManager.WriteLog("Stack: " + exc.StackTrace);
                this._errorCodes = new int[] { -1002 };
                return false;
            }
            finally
            {
                LicenseManager.SetDialogsSuppressed(false);
            }


        }

        /// <summary>
        /// Authorize a feature (replaces LicenseAuth.exe .NET utility)
        /// 
        /// Authorize a feature given an authorization code. Presents the license server login dialog.
        /// </summary>
        /// <param name="code">Authorization code</param>
        /// <param name="modules">List of modules covered by this code</param>
        /// <param name="version">Version covered by this code</param>
        /// <param name="licFile">License file to check out modules from</param>
        /// <returns>TRUE if activation succeeded</returns>
        public bool Authorize(string code, string[] modules, string version, string licFile)
        {
            try
            {
                // Any exception from the activation dialog is reported as false rather than
                // thrown.
                var _dlg = new LicenseActivation(licFile, modules, version);
                _dlg.Authorize(code);
                var _res = _dlg.ShowDialog();
                return _res == DialogResult.OK;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Authorize a feature (replaces LicenseAuth.exe .NET utility)
        /// 
        /// Authorize a feature given an authorization code. Presents the license server login dialog.
        /// </summary>
        /// <param name="code">Authorization code</param>
        /// <param name="module">Module covered by this code</param>
        /// <param name="version">Version covered by this code</param>
        /// <param name="licFile">License file to check out modules from</param>
        /// <returns>TRUE if activation succeeded</returns>
        public bool Authorize(string code, string module, string version, string licFile)
        {
            try
            {
                var _dlg = new LicenseActivation(licFile, module, version);
                _dlg.Authorize(code);
                var _res = _dlg.ShowDialog();
                return _res == DialogResult.OK;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Called only by the single-module checkout, so the multi-module checkout keeps adding to
        /// codes from earlier calls.
        /// </summary>
        private void clearErrorCodes()
        {
            this._errorCodesByFeature = new Dictionary<string, List<int>>();
        }

        /// <summary>
        /// Keeps each code once per feature, so repeated retries with the same error don't add
        /// duplicates.
        /// </summary>
        private void addErrorCode(string feature, int code)
        {
            if (_errorCodesByFeature.ContainsKey(feature) == true)
            {
                var _list = _errorCodesByFeature[feature];
                if (_list.Contains(code) == false)
                {
                    _list.Add(code);
                }
            }
            else
            {
                _errorCodesByFeature.Add(feature, new List<int>(new int[] { code }));
            }
        }



    }
}
