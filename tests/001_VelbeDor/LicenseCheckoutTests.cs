using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VelbeDor;
using VelbeDor.License;
using VelbeDor.Licensing;
using VelbeDor.Licensing.UI;
using Xunit;

namespace Tests.VelbeDor
{
    public class LicenseCheckoutTests
    {
        readonly string _lic = Path.GetTempFileName();

        public LicenseCheckoutTests()
        {
            File.WriteAllText(_lic, "LICENSE velbedor expired 2.0 01-jun-2026 uncounted options=extension_a,b sig=\"AB\"\n");
        }

        [Fact]
        public void Checkout_Refused_CallbackRetriesThenGivesUp_WithoutDialog()
        {
            var handler = new LicenseHandlerUI();
            int calls = 0;
            handler.RegisterErrorCallback(-3, code => ++calls < 2);
            LicenseHandle handle;
            Assert.False(handler.Checkout("expired", "2.0", _lic, out handle));
            Assert.Equal(2, calls);
            Assert.Equal(new[] { -3 }, handler.ErrorCodes);
            Assert.Equal("extension_a,b", handle.Options);
            Assert.False(handle.Success);
        }

        [Fact]
        public void MultiModule_FirstModulesErrorSelectsTheCallback_AndEveryCodeIsKept()
        {
            var handler = new LicenseHandlerUI();
            var seen = new List<int>();
            handler.RegisterErrorCallback(-1, code => { seen.Add(code); return false; });
            handler.RegisterErrorCallback(-3, code => { throw new InvalidOperationException("not the first error"); });
            Assert.False(handler.Checkout(new[] { "missing", "expired" }, "2.0", _lic));
            Assert.Equal(new[] { -1 }, seen);
            Assert.Equal(new[] { -1, -3 }, handler.ErrorCodes);
        }

        [Fact]
        public void MultiModule_RetryInTheWindow_ChecksOutAgain_AndCloseGivesUp()
        {
            File.WriteAllText(_lic, "");
            var shown = new List<string>();
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var win = Application.OpenForms.OfType<LicenseIssueAdvancedWin>().FirstOrDefault();
                if (win == null || !win.Visible)
                {
                    return;
                }
                shown.Add(win.Controls.OfType<TextBox>().First().Text);
                if (shown.Count == 1)
                {
                    File.WriteAllText(_lic, "LICENSE velbedor A 2.0 01-jun-2026 uncounted options=extension_a\nLICENSE velbedor B 2.0 permanent uncounted\n");
                }
                ((Button)(shown.Count == 1 ? win.AcceptButton : win.CancelButton)).PerformClick();
            };
            timer.Start();
            Assert.False(new LicenseHandlerUI().Checkout(new[] { "A", "B" }, "2.0", _lic));
            timer.Stop();
            Assert.Equal(2, shown.Count);
            Assert.Contains("A v2.0: error -1", shown[0]);
            Assert.Contains("A v2.0: error -3", shown[1]);
            Assert.Contains("B v2.0: error -101", shown[1]);
        }

        [Fact]
        public void ExceptionDuringCheckout_GivesMinus1001_OrMinus1002ForSeveralModules()
        {
            var handler = new LicenseHandlerUI();
            handler.RegisterErrorCallback(-1, code => { throw new InvalidOperationException("callback failed"); });
            Assert.False(handler.Checkout("missing", "2.0", _lic));
            Assert.Equal(new[] { -1001 }, handler.ErrorCodes);
            Assert.False(handler.Checkout(new[] { "missing" }, "2.0", _lic));
            Assert.Equal(new[] { -1002 }, handler.ErrorCodes);
        }

        [Fact]
        public void AuthorizeStandalone_RefusedByTheService_ReturnsFalse_AndTellsTheView()
        {
            using (var stub = new ServiceStub.ServiceStub(0, Path.GetTempPath()).Start())
            {
                string config = Path.GetTempFileName();
                File.WriteAllText(config, "<configuration><system.serviceModel><client><endpoint name='softwareSoap' address='http://127.0.0.1:"
                    + stub.Port + "/software.asmx' binding='basicHttpBinding' contract='LicenseService.softwareSoap'/></client></system.serviceModel></configuration>");
                var domain = AppDomain.CreateDomain("activation", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
                try
                {
                    var activation = (Activation)domain.CreateInstanceAndUnwrap(typeof(Activation).Assembly.FullName, typeof(Activation).FullName);
                    Assert.Equal("False: Activation refused: this licence service stand-in accepts no code.", activation.Run("CODE-1", _lic));
                    Assert.StartsWith("LICENSE velbedor expired", File.ReadAllText(_lic));
                }
                finally
                {
                    AppDomain.Unload(domain);
                }
            }
        }

        /// <summary> Runs in the AppDomain whose .config points the licence service at the stub. </summary>
        public class Activation : MarshalByRefObject, IView
        {
            string _shown = "";

            public string Run(string code, string licFile)
            {
                LicenseManager.SetView(this);
                return LicenseManager.AuthorizeStandalone(code, licFile) + ":" + _shown;
            }

            public void ShowMessage(string msg) { _shown += " " + msg; }
            public void ShowError(string msg) { _shown += " " + msg; }
            public bool AskYesNo(string msg) { return false; }
        }
    }
}
