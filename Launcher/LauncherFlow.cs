using System;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Configuration;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Launcher
{
    public class LauncherFlow
    {
        #region Variables
        private Guid instalationID; // InstalationID
        private string launcherVersion;
        private string remoteLauncherVersion;
        private string signatureVersion;
        private string remoteSignatureVersion;

        private bool localDataOk;
        private bool remoteDataOk;

        private String[] messages;

        // Remote data
        private string baseUrl;
        private string nif;
        private string launchUpdateFileUrl;
        private string launchUpdateServiceUrl;
        private string launchVersionFileUrl;
        private string signatureVersionFileUrl;
        #endregion

        #region Properties
        public Guid InstalationID { get { return instalationID; } }
        public bool IsOK { get { return localDataOk && remoteDataOk; } }
        public string[] Messages { get { return messages; } }
        #endregion

        #region Methods
        /// <summary>
        /// Orquestador del arranque
        /// </summary>
        public void Launch()
        {
            String scriptName = DateTime.Now.Ticks.ToString() + ".bat";
            localDataOk = GetLocalData();
            remoteDataOk = GetRemoteData();
            string componentPath = ConfigurationManager.AppSettings["PathToSignatureExe"];
            using (StreamWriter sw = File.CreateText(scriptName))
            {
                sw.WriteLine("ECHO OFF");
                // Recuperar la informacion del componente local y la informacion remota
                // Si todo ok se descarga las nuevas version que proceda
                if (IsOK)
                {
                    if (ComponentNedUpdate(this.launcherVersion, this.remoteLauncherVersion))
                    {
                        // Hay nueva version del lauchner
                        string launcherPath = ConfigurationManager.AppSettings["PathToLauncherFile"];
                        sw.WriteLine("ECHO Se va a actualizar el arranque del componente de firma. Pulse una tecla para continuar...");
                        sw.WriteLine("PAUSE");
                        sw.WriteLine("MOVE \"" + launcherPath + "\" \"" + launcherPath + ".old\"");
                        sw.WriteLine("GetFileFromInet.exe \"" + baseUrl + launcherPath + "." + remoteLauncherVersion + "\" \"" + launcherPath + "\"");
                        AddMessage("Incluido en script info para actualizar Launcher.");
                    }
                    if (ComponentNedUpdate(this.signatureVersion,this.remoteSignatureVersion))
                    {
                        // Hay nueva version del componente
                        sw.WriteLine("ECHO Se va a actualizar el componente de firma. Pulse una tecla para continuar...");
                        sw.WriteLine("PAUSE");
                        sw.WriteLine("MOVE  \"" + componentPath + "\" \"" + componentPath + ".old\"");
                        sw.WriteLine("GetFileFromInet.exe \"" + baseUrl + componentPath + "." + this.remoteSignatureVersion + "\" \"" + componentPath + "\"");
                        AddMessage("Incluido en script info para actualizar Componente de Firma.");
                    }
                }
                else
                {
                    //algo ha fallado
                    AddMessage("No se han podido recuperar los datos. Local:" + localDataOk.ToString() + ".Remoto:" + remoteDataOk.ToString() + ".");
                }
                // START takes its first quoted argument as the window's title, hence the empty one
                sw.WriteLine("START \"\" \"" + componentPath + "\"");
                // Hecho lo arrancamos
                sw.Close();
            }
            this.ShowMessages();
            Process process = new Process ();
            process.StartInfo .FileName = scriptName;
            process.Start();
        }
        /// <summary>
        /// Lee o genera los datos locales
        /// </summary>
        /// <remarks>
        /// Recupra o escribe el ID de la instalacion en un fichero
        /// Recupera la version del launcher
        /// Recupera la version del componente
        /// </remarks>
        /// <returns>true=Ok/false=error</returns>
        private bool GetLocalData()
        {
            string installationFile = ConfigurationManager.AppSettings["InstallationFileId"];
            string componentPath = ConfigurationManager.AppSettings["PathToSignatureExe"];
            bool result=true;
            try
            {
                FileInfo fileInfo = new FileInfo(installationFile);
                if (fileInfo.Exists)
                {
                    //El fichero existe leemos el ID
                    instalationID = Guid.Parse ( File.ReadAllText(installationFile));
                    AddMessage("Leido Id app local.");
                }
                else
                {
                    // El fichero no existe creamos uno nuevo
                    instalationID = Guid.NewGuid();
                    File.WriteAllText(installationFile, instalationID.ToString());
                    AddMessage("Se ha generado el id "+instalationID .ToString ()+ " como id de la instalación.");
                }
                launcherVersion = FileVersionInfo.GetVersionInfo (System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
                signatureVersion = FileVersionInfo.GetVersionInfo(AppDomain.CurrentDomain.BaseDirectory+componentPath ).FileVersion;
            }
            catch (Exception exp)
            {
                result = false;
                AddMessage("Error:" + exp.Message);
            }
            return result;
        }
        /// <summary>
        /// Lee o genera los datos remotos
        /// </summary>
        /// <remarks>
        /// Recupra la info para la actualizacion
        /// Recupera la version del launcher
        /// Recupera la version del componente
        /// </remarks>
        /// <returns>true=Ok/false=error</returns>
        private bool GetRemoteData()
        {
            baseUrl = ConfigurationManager.AppSettings["BlobContainerUrl"];
            string fileUpdateName = ConfigurationManager.AppSettings["BlobUpdateUrl"];
            string fileVersionName = ConfigurationManager.AppSettings["LauncherVersionUrl"];
            string fileVersionSignatureName = ConfigurationManager.AppSettings["SignatureVersionUrl"];
            launchUpdateFileUrl = baseUrl + fileUpdateName;
            launchVersionFileUrl = baseUrl + fileVersionName;
            signatureVersionFileUrl = baseUrl + fileVersionSignatureName;
            bool result=true ;
            bool verifyServiceActivated = false;
            string verifyServiceUri = string.Empty;
            string verifyServiceParam = string.Empty ;
            try
            {
                using (WebClient client = new WebClient())
                {
                    string[] downloadedData = client.DownloadString(launchUpdateFileUrl).Split(new string[] {"\r\n","\n" }, StringSplitOptions.None);
                    AddMessage("Leyendo el Fichero de actualizacion. Valores:");
                    foreach (string configLine in downloadedData)
                    {
                        string[] splitedLine=configLine.Split('=');
                        string key=splitedLine[0];
                        string value=splitedLine.Length >1?splitedLine[1]:string.Empty;
                        AddMessage("\tKey:"+key +".\tValor:"+value);
                        switch (key.ToUpper ())
                        {
                            case "UPDATESERVICESTAUS":
                                if (value.ToUpper()  == "ON" || value.ToUpper() == "SI" || value.ToUpper() == "YES") verifyServiceActivated = true;
                                break;
                            case "UPDATESERVICEURI":
                                verifyServiceUri = value;
                                break;
                            case "UPDATESERVICEPARAM":
                                verifyServiceParam = value;
                                break;
                            default:
                                break;
                        }
                    }
                    remoteLauncherVersion = client.DownloadString(launchVersionFileUrl).Trim();
                    remoteSignatureVersion=client.DownloadString (signatureVersionFileUrl).Trim();
                    AddMessage("Leidos los ficheros de version. Launcher:" + remoteLauncherVersion + ".Signature:" + remoteSignatureVersion + ".");
                }
            }
            catch (Exception exp)
            {
                result = false ;
                AddMessage("Error en GetRemoteData:" + exp.Message);
            }
            return result;
        }
        /// <summary>
        /// Determina si se necesita actualizar la version del componente
        /// </summary>
        /// <remarks>
        /// <para>La estrategia es que se ha proporcionado un nuevo formato para dar cierta flexibilidad al versionado.</para>
        /// <para>Ademas se considera que nosotros sabemos cual es el esquema de versionado.</para>
        /// <para>Se valora de la siguiente manera.</para>
        /// <para>Versiones:</para>
        /// <para>\tNL=> version local del componente</para>
        /// <para>\tVR=> version remota del componente</para>
        /// <para>\tFP=> Formato de la version esperado no es un numero se descarta actualización</para>
        /// <para>Se comienza por comprobar si la cadena de  la  version remota coincide con lo esperado.</para>
        /// <para>Se Recupera el patron del formato de la version del producto. El patron es regexprs.</para>
        /// <para>\tVersion patrón ejemplo:'2.0'. Regexprs '^\d+\.\d+$' </para>
        /// <para>La version remota a nivel  cadena debe coincidir con este patrón.</para>
        /// <para>Se eliminan los caracteres espacio al principio y al final de las versiones lo vamos a empezar a tratar como versiones numeros.</para>
        /// <para>Opciones de valoración</para>
        /// <para>Version Remota coincide con FP:NO-> No se actualiza. El formato de la versión es incorrecto no valoramos.</para>
        /// <para>Vers Remota =Vers Local -> Están en la misma versión NO SE ACTUALIZA</para>
        /// <para>Vers Local es distinta y diferente es inicial de Vers Remota-> Están en la misma versión pero con distinta revisión NO SE ACTUALIZA</para>
        /// <para>Vers Local menor que Vers Remota -> NECESITA ACTUALIZACION</para>
        /// <para>Ante la duda el sistema NO se actualiza </para>
        /// </remarks>
        /// <returns>true=Necesita Actualización</returns>
        private bool ComponentNedUpdate(string localVersion, string remoteVersion)
        {
            Version local, remote;
            if (localVersion != null && Regex.IsMatch(remoteVersion , @"^\d+\.\d+\s*$") && Version.TryParse(localVersion, out local) && Version.TryParse(remoteVersion, out remote) && local < remote)
            {
                return true ;
            }
            return false;
        }

        /// <summary>
        /// Visualiza todos los mensajes que haya acumulados
        /// </summary>
        private void ShowMessages()
        {
            for (string message = PullMessage (); message!=null; message = PullMessage())
            {
                Console.WriteLine(message);
            }
        }
        /// <summary>
        /// Agrega un mensaje a la cola de mensajes
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool AddMessage(String message)
        {
            int curSize=0;
            if (messages == null)
            {
                messages = new string[1];
            }
            else
            {
                curSize = messages.Length;
                Array.Resize<string>(ref this.messages, messages.Length + 1);
            }
            if (messages.Length != curSize + 1) return false;
            else
            { 
                messages[messages.Length-1] = message;
                return true;
            }
        }
        /// <summary>
        /// Devuelve y elimina el primer mensaje, el más antiguo
        /// </summary>
        /// <returns></returns>
        private String PullMessage()
        {
            String message = null;
            if (messages != null)
            {
                message = messages[0];
                if (messages.Length <= 1)
                {
                    messages = null;
                }
                else
                {
                    System.Array.Copy(messages, 1, messages, 0, messages.Length - 1);
                    System.Array.Resize<String>(ref this.messages, messages.Length - 1);
                }
            }
            return message;
        }
        #endregion
    }
}
