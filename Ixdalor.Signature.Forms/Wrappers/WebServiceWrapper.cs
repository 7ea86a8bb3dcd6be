/*
 * Starts and stops a self-hosted OWIN web application configured by Api.Startup, keeping its
 * handle in order to report whether it is running.
 */
using Microsoft.Owin.Hosting;
using System;

namespace Ixdalor.Signature.Forms.Wrappers
{
    public class WebServiceWrapper
    {
        IDisposable webApp;

        public bool IsServiceRunning { get { return webApp != null; } }

        public void StartService(int port)
        {
            // The "+" host binds every host name on the port over HTTPS.
            webApp = WebApp.Start<Api.Startup>("https://+:" + port);
        }

        public void StopService()
        {
            // This must follow a successful StartService; when nothing is running, webApp is null.
            this.webApp.Dispose();
            this.webApp = null;
        }
    }
}
