/*
 * SwitchService handles both the form's load and the button. It stops the service if the wrapper
 * reports it running, otherwise starts it on the configured port, and then redraws the label and
 * the button. So loading starts the service, each click flips it, and closing stops it only if it
 * is still running.
 */
using Ixdalor.Signature.Forms.Wrappers;
using System;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace Ixdalor.Signature.Forms
{
    /// <summary>
    /// Main window: starts the local signature service on load on the port that App.config names,
    /// shows whether it runs, stops and starts it with its button, and stops it on close.
    /// </summary>
    public class ServiceForm : Form
    {
        private readonly WebServiceWrapper webService = new WebServiceWrapper();
        /// <summary>
        /// Read once, when the form is built. A missing or non-numeric ServicePort makes int.Parse
        /// throw, so the form cannot be created.
        /// </summary>
        private readonly int port = int.Parse(ConfigurationManager.AppSettings["ServicePort"]);
        private readonly Label stateLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
        private readonly Button switchButton = new Button { Dock = DockStyle.Bottom, Height = 32 };

        public ServiceForm()
        {
            Text = "Componente de firma";
            Icon = Properties.Resources.signature;
            ClientSize = new Size(360, 100);
            Controls.Add(stateLabel);
            Controls.Add(switchButton);
            Load += (sender, e) => SwitchService();
            switchButton.Click += (sender, e) => SwitchService();
            FormClosing += (sender, e) =>
            {
                if (webService.IsServiceRunning)
                {
                    webService.StopService();
                }
            };
        }

        private void SwitchService()
        {
            if (webService.IsServiceRunning)
            {
                webService.StopService();
            }
            else
            {
                webService.StartService(port);
            }
            // The texts are read back from IsServiceRunning after the switch, so a start that
            // leaves the service stopped shows "detenido" and "Arrancar".
            stateLabel.Text = "Servicio https://localhost:" + port + "/api/signature: "
                + (webService.IsServiceRunning ? "en marcha" : "detenido");
            switchButton.Text = webService.IsServiceRunning ? "Detener" : "Arrancar";
        }
    }
}
