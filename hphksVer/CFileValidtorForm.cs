/*
 * Loads a file list, either the XML file the user picked or the list embedded in the resources,
 * checks each listed file on disk, and shows one result row per file in a grid. ProcessValidate
 * loads the input. ValidateAllFiles then takes the header element out, builds a fresh output
 * document, resolves each entry's path and passes it to CheckFile. CheckFile hashes the file, gets
 * a pass/fail from Validate.IsValidSignature, reads the version and a registry count, and appends
 * a FileInfo row. The output is saved to a temp file, read back into the DataSet behind the grid,
 * and deleted. A separate button checks the signature of the single file named in the text box.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;




namespace hphksVer
{
    public class CFileValidtorForm : Form
    {
        /// <summary>
        /// Backs the grid. PopulateGrid clears its rows and refills it from the saved output XML on
        /// each run.
        /// </summary>
        private DataSet m_dsResults = new DataSet("DataSet");

        /// <summary>
        /// Null or empty means the embedded file list is used. It is set by the browse dialog or
        /// when focus leaves the text box.
        /// </summary>
        private string m_sSelectedFile; 
        /// <summary>
        /// Filled by GetSoftPaqData only for header elements that are present. A later input that
        /// lacks one of them keeps the earlier run's value, and CreateOuputStub writes that value
        /// into the output header.
        /// </summary>
        private string m_sSoftPaqNumber;
        private string m_sSoftPaqName;
        private string m_sSoftPaqVersion;

        /// <summary>
        /// Used to expand the placeholders in TargetDir values. Each field is null when the
        /// variable is not set in the environment.
        /// </summary>
        private string m_sProgramFiles = Environment.GetEnvironmentVariable("ProgramFiles");
        private string m_sProgramFilesX86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
        private string m_sWinDir = Environment.GetEnvironmentVariable("windir");

        /// <summary>
        /// Starts as the TEMP folder plus a backslash. ValidateAllFiles appends sSaveFileName once,
        /// so "C:\Temp\" becomes "C:\Temp\fileoutput.xml" and stays that way on later runs.
        /// </summary>
        private string sTempSave = Environment.GetEnvironmentVariable("TEMP") + "\\";

        /// <summary>
        /// Only the member names matter in this code: ToString() turns them into XML element names,
        /// so Nodes.md5.ToString() gives "md5", the element read for the expected hash.
        /// </summary>
        private enum Nodes
        {
            Index = 0,
            TargetDir = 1,
            File = 2,
            StatusOnTarget = 3,
            Version = 4,
            Size = 5,
            Date = 6,
            Time = 7,
            md5 = 8
        }

        /// <summary>
        /// xDocIn is reloaded on each run, and RemoveSoftPaqInfo strips its header element.
        /// xDocOutput is replaced by a new stub on each run and collects the result rows.
        /// </summary>
        XmlDocument xDocIn = new XmlDocument();
        XmlDocument xDocOutput = new XmlDocument();

        private string sSaveFileName = "fileoutput.xml";

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox gbFiles;
        private System.Windows.Forms.GroupBox gbInput;
        private System.Windows.Forms.Label lblFile;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.TextBox tbInputFile;
        private System.Windows.Forms.Button btnValidate;
        private System.Windows.Forms.Label lblValidating;
        private System.Windows.Forms.GroupBox gbSoftPaq;
        private System.Windows.Forms.Label lblNumber;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label lblSoftPaqName;
        private System.Windows.Forms.Label lblSoftPaqVersion;
        private System.Windows.Forms.Label lblSoftPaqNumber;
        private System.Windows.Forms.DataGridView dgvResults;
        private System.Windows.Forms.Button btnUpdate;

        /// <summary>
        /// True when pointers are 4 bytes, that is, when the process runs as 32-bit.
        /// ValidateAllFiles uses it to pick which Program Files folder replaces the placeholder.
        /// </summary>
        private bool Is32BitOs
        {
            get
            {
                return IntPtr.Size == 4;
            }
        }

        public CFileValidtorForm()
        {
            InitializeComponent();

            // InitializeComponent sets the grip to Hide, so this line must come after it for Show
            // to take effect.
            this.SizeGripStyle = SizeGripStyle.Show;
        }

        private void CFileValidtorForm_Load(object sender, EventArgs e)
        {
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            OpenFileDialog oDialog = new OpenFileDialog();

            oDialog.Filter = "Executable Files (*.dll;*.exe)|*.dll;*.exe|XML files (*.xml)|*.xml|All files (*.*)|*.*";
            oDialog.SupportMultiDottedExtensions = true;
            oDialog.Multiselect = false;
            oDialog.ShowHelp = false;
            oDialog.Title = "Locate input XML file";
            oDialog.InitialDirectory = ".";

            // Only an OK result changes the selection. Cancelling keeps the earlier path in the
            // field and in the text box.
            if (oDialog.ShowDialog() == DialogResult.OK)
            {
                if (oDialog.FileName != "")
                {
                    m_sSelectedFile = oDialog.FileName;
                }
                else
                {
                    MessageBox.Show("You must select an XML input file!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // The text box mirrors the field so the path the user sees is the one
                // ProcessValidate will load. The same box also feeds the single-file check, which
                // is why executables are offered in the filter.
                if (m_sSelectedFile != null)
                {
                    tbInputFile.Text = m_sSelectedFile;
                }
            }
        }

        private void btnValidate_Click(object sender, EventArgs e)
        {            
            // Reads the text box directly rather than m_sSelectedFile, so a typed path counts here
            // even before focus leaves the box. The one-argument signature check runs on that file
            // and its bool result picks the message.
            string sFileName = tbInputFile.Text; 
            bool bIsSigned = hphksVer.Validate.IsValidSignature(sFileName);
            if (bIsSigned)
            {
                MessageBox.Show
                (
                    "File is HPSigned"
                );
            }
            else
            {
                MessageBox.Show
               (
                   "File is NOT HPSigned"
               );
            }

        }

        /// <summary>
        /// Chooses the input: the embedded list when no path is set, otherwise the selected file.
        /// Any exception from loading or from the whole validation run is caught here and shown,
        /// with the label telling which branch failed.
        /// </summary>
        private void ProcessValidate()
        {
            if (String.IsNullOrEmpty(m_sSelectedFile))
            {
                try
                {
                    xDocIn.LoadXml(hphksVer.Properties.Resources.filelist);
                    ValidateAllFiles(xDocIn);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Exception 1 in ProcessValidate", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                try
                {
                    xDocIn.Load(m_sSelectedFile);
                    ValidateAllFiles(xDocIn);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Exception 2 in ProcessValidate", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void ValidateAllFiles(XmlDocument xDocIn)
        {
            if (xDocIn != null)
            {
                UpdateLabelValidating("Validating...");

                //This is the path to the collection of FileInfo nodes we need
                // to process
                string sXmlPath = "//FileList";                

                // Must run before CreateOuputStub, because it fills the header fields that the
                // stub copies. The input needs a header element under FileList; without one this
                // returns null, and the next lookup throws into ProcessValidate's message box.
                XmlDocument xDocTemp = RemoveSoftPaqInfo(xDocIn);

                xDocOutput = CreateOuputStub();

                XmlNode xnRootNode = xDocTemp.SelectSingleNode(sXmlPath);
                if(xnRootNode != null)
                {
                    // An entry missing TargetDir, File or md5 is skipped and produces no output
                    // row.
                    XmlNodeList xnlFileInfo = xnRootNode.SelectNodes("FileInfo");
                    if(xnlFileInfo != null)
                    {
                        string sTargetDir = null;
                        string sFile = null;
                        string sMd5 = null;

                        /* First we need to iterate over the filelist to get the needed data */
                        foreach (XmlNode xn in xnlFileInfo)
                        {
                            //Process each element
                            XmlNode xnTemp = xn.SelectSingleNode(Nodes.TargetDir.ToString());
                            if (xnTemp != null)
                            {
                                sTargetDir = xnTemp.InnerText;

                                /* This is here to take care of the leftover dynamic values from Advanced Installer.
                                 * When we run this in 64-bit machine this is a nonissue but when we use this to
                                 * check 32-bit machines we need to check in program files, not progam files (x86) */
                                if (Is32BitOs)
                                {
                                    // Replace is case-sensitive, so only the exact lowercase
                                    // placeholder is expanded.
                                    sTargetDir = sTargetDir.Replace("%programfiles%", m_sProgramFiles);
                                }
                                else
                                {
                                    sTargetDir = sTargetDir.Replace("%programfiles%", m_sProgramFilesX86);
                                }

                                sTargetDir = sTargetDir.Replace("%windir%", m_sWinDir);

                                // Trimming after the expansion removes stray spaces around the
                                // directory. For example, "%windir%\System32 " becomes
                                // "C:\Windows\System32", and with File "a.dll" the path checked is
                                // "C:\Windows\System32\a.dll".
                                sTargetDir = sTargetDir.Trim();

                                xnTemp = xn.SelectSingleNode(Nodes.File.ToString());
                                if (xnTemp != null)
                                {
                                    sFile = sTargetDir + "\\" + xnTemp.InnerText;

                                    xnTemp = xn.SelectSingleNode(Nodes.md5.ToString());
                                    if (xnTemp != null)
                                    {
                                        sMd5 = xnTemp.InnerText;

                                        /* We've got the data we need, call CheckFile to proccess the data and compare it with
                                         * the files on the file system */
                                        UpdateLabelValidating(sFile);
                                        // Shows the path first so the label tells which file is
                                        // being checked while CheckFile runs.
                                        CheckFile(sFile, sMd5);
                                    }
                                }

                            }
                        }

                        UpdateLabelValidating("Ready");

                    }
                }

                // Keeps repeated runs from appending the file name a second time.
                if (!sTempSave.EndsWith(sSaveFileName))
                {
                    sTempSave += sSaveFileName;
                }
                try
                {
                    // PopulateGrid reads the saved file back from sTempSave, so it has to run
                    // after Save and before the delete that follows.
                    xDocOutput.Save(sTempSave);

                    PopulateGrid(xDocOutput);

                    /* We're done, delete the intermediate file and moveon */
                    File.Delete(sTempSave);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Exception in ValidateAllFiles", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Update repaints the label at once. The validation loop runs on the UI thread, so without
        /// this call the text would not change until the loop ended.
        /// </summary>
        private void UpdateLabelValidating(string sTargetFile)
        {
            lblValidating.Text = sTargetFile;
            lblValidating.Update();
        }

        private void PopulateGrid(XmlDocument xDocOutput)
        {
            // Clearing first removes rows from earlier runs. ReadXml infers the tables from the
            // element names, and FileInfo holds one row per CheckFile call, with columns in the
            // order CheckFile writes them.
            m_dsResults.Clear();
            m_dsResults.ReadXml(sTempSave);
            dgvResults.DataSource = m_dsResults.Tables["FileInfo"];
        }

        /// <summary>
        /// Builds one result row for sTargetFile. The first part sets the signature column, the
        /// second the hash, date and service status, and the last part writes the row into
        /// xDocOutput. Status starts as "OK", and each later check may overwrite it, so a stopped
        /// service replaces an earlier hash mismatch.
        /// </summary>
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        private void CheckFile(string sTargetFile, string sMd5)
        {
            string sStatus = "OK";
            string sDateModified = string.Empty;
            string sVersionOnSystem = string.Empty;
            string sHpSignResult = string.Empty;
            bool bHpValidationfile = false;

            // Targets that are themselves companion files get "N/A" in the signature column. This
            // test ignores case.
            if (!sTargetFile.ToLowerInvariant().EndsWith(".hpsign"))
            {
                try
                {
                    // The signature check runs only when a companion file exists next to the
                    // target, named by appending ".hpsign". For example, "x.dll" looks for
                    // "x.dll.hpsign".
                    string hpSignFile = sTargetFile + ".hpsign";
                    if (File.Exists(hpSignFile))
                    {

                        // For five listed names, the file checked is a fixed path in the GAC
                        // instead of the listed location. Its version is read there and passed on
                        // to the output row, and the two-argument check pairs that file with the
                        // companion.
                        if (sTargetFile.Contains("hpCasl.dll"))
                        {
                            string sHpCaslDllLoc = @"C:\Windows\assembly\GAC_MSIL\hpCasl\3.5.1.1__9c6f83d5b7f3d097\hpCasl.dll";
                            System.Diagnostics.FileVersionInfo hpCaslFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(sHpCaslDllLoc);
                            sVersionOnSystem = hpCaslFileVersionInfo.FileVersion;
                            bHpValidationfile = hphksVer.Validate.IsValidSignature(sHpCaslDllLoc, hpSignFile);
                        }
                        else if (sTargetFile.Contains("CaslShared.dll"))
                        {
                            string sHpCaslShareDllLoc = @"C:\Windows\assembly\GAC_MSIL\CaslShared\3.5.1.1__9c6f83d5b7f3d097\CaslShared.dll";
                            System.Diagnostics.FileVersionInfo hpCaslShareFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(sHpCaslShareDllLoc);
                            sVersionOnSystem = hpCaslShareFileVersionInfo.FileVersion;
                            bHpValidationfile = hphksVer.Validate.IsValidSignature(sHpCaslShareDllLoc, hpSignFile);
                        }
                        else if (sTargetFile.Contains("hpCaslLibrary.dll"))
                        {
                            string sHpCaslLibraryDllLoc = @"C:\Windows\assembly\GAC_MSIL\hpCASLLibrary\3.0.1.1__67b8d1b5179ba5f8\hpCaslLibrary.dll";
                            System.Diagnostics.FileVersionInfo hpCaslLibraryFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(sHpCaslLibraryDllLoc);
                            sVersionOnSystem = hpCaslLibraryFileVersionInfo.FileVersion;
                            bHpValidationfile = hphksVer.Validate.IsValidSignature(sHpCaslLibraryDllLoc, hpSignFile);
                        }
                        else if (sTargetFile.Contains(@"3.0\Interop.HPQWMIEXLib.dll"))
                        {
                            string sHpqWmiExDllLoc = @"C:\Windows\assembly\GAC_MSIL\Interop.HPQWMIEXLib\1.0.0.0__67b8d1b5179ba5f8\Interop.HPQWMIEXLib.dll";
                            System.Diagnostics.FileVersionInfo hpqWmiExFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(sHpqWmiExDllLoc);
                            sVersionOnSystem = hpqWmiExFileVersionInfo.FileVersion;
                            bHpValidationfile = hphksVer.Validate.IsValidSignature(sHpqWmiExDllLoc, hpSignFile);
                        }
                        else if (sTargetFile.Contains("Interop.HPQTOASTERLib.dll"))
                        {
                            string sHpqtToasterDllLoc = @"C:\Windows\assembly\GAC_MSIL\Interop.HPQTOASTERLib\1.0.0.0__67b8d1b5179ba5f8\Interop.HPQTOASTERLib.dll";
                            System.Diagnostics.FileVersionInfo hpqtToasterFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(sHpqtToasterDllLoc);
                            sVersionOnSystem = hpqtToasterFileVersionInfo.FileVersion;
                            bHpValidationfile = hphksVer.Validate.IsValidSignature(sHpqtToasterDllLoc, hpSignFile);
                        }
                        else
                        {
                            // Other targets use the one-argument check on the listed path, and no
                            // version is recorded here, so the row's version comes from the file
                            // itself later.
                            bHpValidationfile = hphksVer.Validate.IsValidSignature(sTargetFile);
                        }

                        if (bHpValidationfile)
                        {
                            sHpSignResult = "HPSigned";
                        }
                        else
                        {
                            sHpSignResult = "HPSigned Failed";
                        }
                    }
                    else
                    {
                        sHpSignResult = "HPSigned Not found";
                    }
                }
                catch (Exception ex)
                {
                    // The check could not be made; the signature column says why.
                    sHpSignResult = "Exception: " + ex.Message;
                }
            }
            else
            {
                sHpSignResult = "N/A";
            }

            // do the rest of the work only if we have a valid file to process
            //Ok, kind of annoying - some of the dlls live in a different location as to their expected location
            // in the file list - in those cases - going to have to code around it - just deal with the few
            // unique cases by hand.
            if (File.Exists(sTargetFile) || ((sTargetFile.Contains("hpCasl.dll") || (sTargetFile.Contains("CaslShared.dll")) || (sTargetFile.Contains("hpCaslLibrary.dll")) || (sTargetFile.Contains(@"3.0\Interop.HPQWMIEXLib.dll")) || (sTargetFile.Contains("Interop.HPQTOASTERLib.dll")))))
            {

                // This part runs when the file exists or its name matches one of the five
                // redirected assemblies. For those names, the fixed GAC path is opened instead,
                // and if that file is missing the catch records the exception as the status.
                try
                {
                    FileStream oFs;
                    if ((sTargetFile.Contains("hpCasl.dll")) && (!sTargetFile.EndsWith(".hpsign")))
                    {
                        string sHpCaslDllLoc = @"C:\Windows\assembly\GAC_MSIL\hpCasl\3.5.1.1__9c6f83d5b7f3d097\hpCasl.dll";
                        // The Date column holds the file's creation time, formatted with the
                        // current culture.
                        sDateModified = File.GetCreationTime(sHpCaslDllLoc).ToString();
                        oFs = new FileStream(sHpCaslDllLoc, FileMode.Open, FileAccess.Read);
                    }
                    else if ((sTargetFile.Contains("CaslShared.dll")) && (!sTargetFile.EndsWith(".hpsign")))
                    {
                        string sHpCaslShareDllLoc = @"C:\Windows\assembly\GAC_MSIL\CaslShared\3.5.1.1__9c6f83d5b7f3d097\CaslShared.dll";
                        sDateModified = File.GetCreationTime(sHpCaslShareDllLoc).ToString();
                        oFs = new FileStream(sHpCaslShareDllLoc, FileMode.Open, FileAccess.Read);
                    }
                    else if ((sTargetFile.Contains("hpCaslLibrary.dll")) && (!sTargetFile.EndsWith(".hpsign")))
                    {
                        string sHpCaslLibraryDllLoc = @"C:\Windows\assembly\GAC_MSIL\hpCASLLibrary\3.0.1.1__67b8d1b5179ba5f8\hpCaslLibrary.dll";
                        sDateModified = File.GetCreationTime(sHpCaslLibraryDllLoc).ToString();
                        oFs = new FileStream(sHpCaslLibraryDllLoc, FileMode.Open, FileAccess.Read);
                    }
                    else if ((sTargetFile.Contains(@"3.0\Interop.HPQWMIEXLib.dll")) && (!sTargetFile.EndsWith(".hpsign")))
                    {
                        string sHpqWmiExDllLoc = @"C:\Windows\assembly\GAC_MSIL\Interop.HPQWMIEXLib\1.0.0.0__67b8d1b5179ba5f8\Interop.HPQWMIEXLib.dll";
                        sDateModified = File.GetCreationTime(sHpqWmiExDllLoc).ToString();
                        oFs = new FileStream(sHpqWmiExDllLoc, FileMode.Open, FileAccess.Read);
                    }
                    else if ((sTargetFile.Contains("Interop.HPQTOASTERLib.dll")) && (!sTargetFile.EndsWith(".hpsign")))
                    {
                        string sHpqtToasterDllLoc = @"C:\Windows\assembly\GAC_MSIL\Interop.HPQTOASTERLib\1.0.0.0__67b8d1b5179ba5f8\Interop.HPQTOASTERLib.dll";
                        sDateModified = File.GetCreationTime(sHpqtToasterDllLoc).ToString();
                        oFs = new FileStream(sHpqtToasterDllLoc, FileMode.Open, FileAccess.Read);
                    }
                    else
                    { 
                        sDateModified = File.GetCreationTime(sTargetFile).ToString();
                        oFs = new FileStream(sTargetFile, FileMode.Open, FileAccess.Read);
                    }

                    // Hashes the whole file read from the stream, giving 16 bytes.
                    MD5 md5 = MD5.Create();
                    byte[] hash = md5.ComputeHash(oFs);
                    oFs.Close();

                    // Parses the expected hex string two characters at a time. For example,
                    // "0x1A2B" becomes "1A2B" and then bytes 0x1A and 0x2B. An odd final character
                    // is dropped by the integer division, and a non-hex pair makes Convert.ToByte
                    // throw, which the catch records as the status.
                    sMd5 = sMd5.Replace("0x", "");
                    byte[] Md5Hex = new byte[sMd5.Length / 2];
                    for (int i = 0; i < sMd5.Length / 2; i++)
                    {
                        var bval = "0x" + sMd5.Substring(i * 2, 2);
                        Md5Hex[i] = Convert.ToByte(bval, 16);
                    }
                    // An expected value of another length than the hash is a mismatch.
                    if (Md5Hex.Length != hash.Length)
                    {
                        sStatus = "Md5 mismatch";
                    }
                    // Stops at the first differing byte. With an empty expected string no bytes
                    // are compared, and the length check above has already set the mismatch.
                    for (int i = 0; i < Md5Hex.Length; i++)
                    {
                        if (Md5Hex[i] != hash[i])
                        {
                            sStatus = "Md5 mismatch";
                            break;
                        }
                    }
                }

                catch (Exception ex)
                {
                    //C'est la vie - Blow it off - status gets set anyway when file compare raises
                    sStatus = "Exception: " + ex.Message;
                }

                try
                {
                    //Now check if we're looking for the hpqwmiex service and see if it has started
                    if (sTargetFile.Contains("hpqwmiex.exe"))
                    {
                        // Only targets whose path contains the service's executable name get this
                        // extra check. Reading Status throws when the service is not installed,
                        // and the catch turns that into a "Not Installed" status.
                        using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("hpqwmiex"))
                        if (sc != null)
                        {
                            System.ServiceProcess.ServiceControllerStatus scs;

                            scs = sc.Status;
                            if (scs != System.ServiceProcess.ServiceControllerStatus.Running)
                            {
                                sStatus = "Not Running";
                            }

                            sc.Close();
                            sc.Dispose();
                            
                        }
                        else
                        {
                            sStatus = "Unable to Communicate with Service Control Manager";
                        }
                    }
                }
                catch (Exception ex)
                {
                    //C'est la vie - Blow it off - status gets set anyway when file compare raises
                    sStatus = "Not Installed: " + ex.Message;
                }
            }
            else    // File doesn't exist!
            {
                // Without the file, hash, date and version stay empty and only the status explains
                // the row.
                sStatus = "File Doesn't exist";
            }

            // The child elements are appended in a fixed order: File, Version, Date, Status,
            // SignFile, SharedCount. That order sets the grid's column order.
            XmlNode oXn = xDocOutput.CreateNode(XmlNodeType.Element, "FileInfo", "");

            XmlNode oXn1 = xDocOutput.CreateNode(XmlNodeType.Element, "File", "");
            oXn1.InnerText = sTargetFile;
            oXn1 = oXn.AppendChild(oXn1);

            oXn1 = xDocOutput.CreateNode(XmlNodeType.Element, Nodes.Version.ToString(), "");

            // The version found in the GAC branch takes precedence. Otherwise it is read from the
            // listed file when that file exists.
            if (String.IsNullOrEmpty(sVersionOnSystem))
            {
                if (File.Exists(sTargetFile))
                {

                    System.Diagnostics.FileVersionInfo oFvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(sTargetFile);
                    oXn1.InnerText = oFvi.FileVersion;
                } 
                else
                {
                    // however don't want a "N/A" when the file isn't there, we'll just leave it blank.
                    oXn1.InnerText = "";
                }
            }
            else
            {
                oXn1.InnerText = sVersionOnSystem;
            }

            oXn1 = oXn.AppendChild(oXn1);

            oXn1 = xDocOutput.CreateNode(XmlNodeType.Element, "Date", "");

            oXn1.InnerText = sDateModified;

            oXn1 = oXn.AppendChild(oXn1);

            oXn1 = xDocOutput.CreateNode(XmlNodeType.Element, "Status", "");
            oXn1.InnerText = sStatus;

            oXn1 = oXn.AppendChild(oXn1);

            oXn1 = xDocOutput.CreateNode(XmlNodeType.Element, "SignFile", "");
            oXn1.InnerText = sHpSignResult;

            oXn1 = oXn.AppendChild(oXn1);

            // Looks up the target's full path as a value name under the shared DLL key. A missing
            // value gives the default 0, and a missing key returns null, so the cast throws and
            // the count stays 0.
            oXn1 = xDocOutput.CreateNode(XmlNodeType.Element, "SharedCount", "");
            int iCount = 0;
            try
            {
                iCount = (int) Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs", sTargetFile, iCount);
            }
            catch (Exception)
            {
                //ignore
            }
            oXn1.InnerText = iCount.ToString();

            oXn1 = oXn.AppendChild(oXn1);

            // Rows are appended under the FileList root, after the header element that
            // CreateOuputStub wrote.
            xDocOutput.DocumentElement.AppendChild(oXn);
        }

        /// <summary>
        /// Header values are escaped for XML. If LoadXml still fails, the message is shown and an
        /// empty document is returned. Values not read yet give empty elements.
        /// </summary>
        private XmlDocument CreateOuputStub()
        {
            XmlDocument xd = new XmlDocument();            

            try
            {
                string sXml = "<?xml version=\"1.0\" standalone=\"yes\"?>";
                sXml += "<FileList>";
                sXml += "<Softpaq>";
                sXml += "<Number>" + System.Security.SecurityElement.Escape(m_sSoftPaqNumber) + "</Number>";
                sXml += "<Name>" + System.Security.SecurityElement.Escape(m_sSoftPaqName) + "</Name>";
                sXml += "<Version>" + System.Security.SecurityElement.Escape(m_sSoftPaqVersion) + "</Version>";
                sXml += "</Softpaq>";
                sXml += "</FileList>";

                xd.LoadXml(sXml);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Exception in CreateOuputStub", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return xd;
        }

        /// <summary>
        /// Reads the header into the fields and labels, then removes it from xDocIn in place and
        /// returns that same document. Removing it keeps the header out of the FileInfo processing.
        /// Returns null when either FileList or the header element is missing.
        /// </summary>
        private XmlDocument RemoveSoftPaqInfo(XmlDocument xDocIn)
        {
            XmlDocument xmlOut = null;

            if(xDocIn != null)
            {
                string sXmlPath = "//FileList";
                XmlNode xnNode = xDocIn.SelectSingleNode(sXmlPath);
                if(xnNode != null)
                {
                    sXmlPath = "Softpaq";
                    XmlNode xnSoftPaq = xnNode.SelectSingleNode(sXmlPath);
                    if(xnSoftPaq != null)
                    {
                        //Get the data out first
                        GetSoftPaqData(xnSoftPaq);

                        xnNode = xnNode.RemoveChild(xnSoftPaq);

                        xmlOut = xDocIn;
                    }
                }
            }

            return xmlOut;
        }

        /// <summary>
        /// Each element found updates both its field and its label. A missing element leaves the
        /// previous value in both.
        /// </summary>
        private void GetSoftPaqData(XmlNode xnSoftPaq)
        {
            string sXmlPath = "Number";
            XmlNode xnNode = xnSoftPaq.SelectSingleNode(sXmlPath);
            if (xnNode != null)
            {                
                m_sSoftPaqNumber = xnNode.InnerText;
                lblSoftPaqNumber.Text = m_sSoftPaqNumber;
            }

            sXmlPath = "Name";
            xnNode = xnSoftPaq.SelectSingleNode(sXmlPath);
            if (xnNode != null)
            {
                m_sSoftPaqName = xnNode.InnerText;
                lblSoftPaqName.Text = m_sSoftPaqName;
            }

            sXmlPath = "Version";
            xnNode = xnSoftPaq.SelectSingleNode(sXmlPath);
            if (xnNode != null)
            {
                m_sSoftPaqVersion = xnNode.InnerText;
                lblSoftPaqVersion.Text = m_sSoftPaqVersion;
            }
        }

        /// <summary>
        /// The typed path takes effect only when focus leaves the box. Clearing it sets an empty
        /// string, so the embedded list is used again.
        /// </summary>
        private void tbInputFile_Leave(object sender, EventArgs e)
        {
            m_sSelectedFile = tbInputFile.Text; 
        }

        /// <summary>
        /// Runs the full list validation, using whatever m_sSelectedFile holds at the time of the
        /// click.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            ProcessValidate();
        }

        /// <summary>
        /// Releases the designer's component container, if it was created, before the base form
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires the handlers. The browse and Validate
        /// buttons, the text box's Leave event, the Update button and the form's Load event each
        /// map to a method above.
        /// </summary>
        private void InitializeComponent()
        {
            this.gbFiles = new System.Windows.Forms.GroupBox();
            this.dgvResults = new System.Windows.Forms.DataGridView();
            this.gbInput = new System.Windows.Forms.GroupBox();
            this.btnSearch = new System.Windows.Forms.Button();
            this.tbInputFile = new System.Windows.Forms.TextBox();
            this.btnValidate = new System.Windows.Forms.Button();
            this.lblFile = new System.Windows.Forms.Label();
            this.lblValidating = new System.Windows.Forms.Label();
            this.gbSoftPaq = new System.Windows.Forms.GroupBox();
            this.lblSoftPaqVersion = new System.Windows.Forms.Label();
            this.lblSoftPaqNumber = new System.Windows.Forms.Label();
            this.lblSoftPaqName = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblNumber = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.gbFiles.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvResults)).BeginInit();
            this.gbInput.SuspendLayout();
            this.gbSoftPaq.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbFiles
            // 
            this.gbFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gbFiles.Controls.Add(this.dgvResults);
            this.gbFiles.Location = new System.Drawing.Point(12, 91);
            this.gbFiles.Name = "gbFiles";
            this.gbFiles.Size = new System.Drawing.Size(812, 300);
            this.gbFiles.TabIndex = 0;
            this.gbFiles.TabStop = false;
            this.gbFiles.Text = "Files";
            // 
            // dgvResults
            // 
            this.dgvResults.AllowUserToAddRows = false;
            this.dgvResults.AllowUserToDeleteRows = false;
            this.dgvResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvResults.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgvResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvResults.Location = new System.Drawing.Point(6, 19);
            this.dgvResults.Name = "dgvResults";
            this.dgvResults.Size = new System.Drawing.Size(800, 275);
            this.dgvResults.TabIndex = 0;
            // 
            // gbInput
            // 
            this.gbInput.Controls.Add(this.btnSearch);
            this.gbInput.Controls.Add(this.tbInputFile);
            this.gbInput.Controls.Add(this.btnValidate);
            this.gbInput.Controls.Add(this.lblFile);
            this.gbInput.Location = new System.Drawing.Point(12, 12);
            this.gbInput.Name = "gbInput";
            this.gbInput.Size = new System.Drawing.Size(535, 68);
            this.gbInput.TabIndex = 1;
            this.gbInput.TabStop = false;
            this.gbInput.Text = "Input";
            // 
            // btnSearch
            // 
            this.btnSearch.Location = new System.Drawing.Point(404, 25);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(25, 23);
            this.btnSearch.TabIndex = 4;
            this.btnSearch.Text = "...";
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // tbInputFile
            // 
            this.tbInputFile.Location = new System.Drawing.Point(65, 27);
            this.tbInputFile.Name = "tbInputFile";
            this.tbInputFile.Size = new System.Drawing.Size(333, 20);
            this.tbInputFile.TabIndex = 3;
            this.tbInputFile.Leave += new System.EventHandler(this.tbInputFile_Leave);
            // 
            // btnValidate
            // 
            this.btnValidate.Location = new System.Drawing.Point(451, 25);
            this.btnValidate.Name = "btnValidate";
            this.btnValidate.Size = new System.Drawing.Size(75, 23);
            this.btnValidate.TabIndex = 2;
            this.btnValidate.Text = "Validate";
            this.btnValidate.UseVisualStyleBackColor = true;
            this.btnValidate.Click += new System.EventHandler(this.btnValidate_Click);
            // 
            // lblFile
            // 
            this.lblFile.AutoSize = true;
            this.lblFile.Location = new System.Drawing.Point(6, 30);
            this.lblFile.Name = "lblFile";
            this.lblFile.Size = new System.Drawing.Size(53, 13);
            this.lblFile.TabIndex = 2;
            this.lblFile.Text = "Input File:";
            // 
            // lblValidating
            // 
            this.lblValidating.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblValidating.AutoSize = true;
            this.lblValidating.Location = new System.Drawing.Point(18, 402);
            this.lblValidating.Name = "lblValidating";
            this.lblValidating.Size = new System.Drawing.Size(38, 13);
            this.lblValidating.TabIndex = 3;
            this.lblValidating.Text = "Ready";
            // 
            // gbSoftPaq
            // 
            this.gbSoftPaq.Controls.Add(this.lblSoftPaqVersion);
            this.gbSoftPaq.Controls.Add(this.lblSoftPaqNumber);
            this.gbSoftPaq.Controls.Add(this.lblSoftPaqName);
            this.gbSoftPaq.Controls.Add(this.lblVersion);
            this.gbSoftPaq.Controls.Add(this.lblNumber);
            this.gbSoftPaq.Controls.Add(this.lblName);
            this.gbSoftPaq.Location = new System.Drawing.Point(553, 12);
            this.gbSoftPaq.Name = "gbSoftPaq";
            this.gbSoftPaq.Size = new System.Drawing.Size(271, 68);
            this.gbSoftPaq.TabIndex = 5;
            this.gbSoftPaq.TabStop = false;
            this.gbSoftPaq.Text = "SoftPaq Information";
            // 
            // lblSoftPaqVersion
            // 
            this.lblSoftPaqVersion.AutoSize = true;
            this.lblSoftPaqVersion.Location = new System.Drawing.Point(196, 40);
            this.lblSoftPaqVersion.Name = "lblSoftPaqVersion";
            this.lblSoftPaqVersion.Size = new System.Drawing.Size(0, 13);
            this.lblSoftPaqVersion.TabIndex = 5;
            // 
            // lblSoftPaqNumber
            // 
            this.lblSoftPaqNumber.AutoSize = true;
            this.lblSoftPaqNumber.Location = new System.Drawing.Point(68, 40);
            this.lblSoftPaqNumber.Name = "lblSoftPaqNumber";
            this.lblSoftPaqNumber.Size = new System.Drawing.Size(0, 13);
            this.lblSoftPaqNumber.TabIndex = 4;
            // 
            // lblSoftPaqName
            // 
            this.lblSoftPaqName.AutoSize = true;
            this.lblSoftPaqName.Location = new System.Drawing.Point(59, 19);
            this.lblSoftPaqName.Name = "lblSoftPaqName";
            this.lblSoftPaqName.Size = new System.Drawing.Size(0, 13);
            this.lblSoftPaqName.TabIndex = 3;
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(144, 40);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(45, 13);
            this.lblVersion.TabIndex = 2;
            this.lblVersion.Text = "Version:";
            // 
            // lblNumber
            // 
            this.lblNumber.AutoSize = true;
            this.lblNumber.Location = new System.Drawing.Point(15, 40);
            this.lblNumber.Name = "lblNumber";
            this.lblNumber.Size = new System.Drawing.Size(47, 13);
            this.lblNumber.TabIndex = 1;
            this.lblNumber.Text = "Number:";
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(15, 19);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(38, 13);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "Name:";
            // 
            // btnUpdate
            // 
            this.btnUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUpdate.Location = new System.Drawing.Point(743, 397);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(75, 23);
            this.btnUpdate.TabIndex = 6;
            this.btnUpdate.Text = "Update";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // CFileValidtorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(836, 431);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.gbSoftPaq);
            this.Controls.Add(this.lblValidating);
            this.Controls.Add(this.gbInput);
            this.Controls.Add(this.gbFiles);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.HelpButton = true;
            this.Name = "CFileValidtorForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "IXVEVO Signature Validator";
            this.Load += new System.EventHandler(this.CFileValidtorForm_Load);
            this.gbFiles.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvResults)).EndInit();
            this.gbInput.ResumeLayout(false);
            this.gbInput.PerformLayout();
            this.gbSoftPaq.ResumeLayout(false);
            this.gbSoftPaq.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
