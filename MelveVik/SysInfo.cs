/*
 * Gathers system details and shows them as localized label and value rows. The mySysInfo
 * constructor loads the labels and fills its private value fields from an XML file. Only if that
 * read fails does it fall back to the hpCasl Platform properties, and then it adds one SysInfo row
 * per non-empty value. Both readers write the same fields, so values set by the file before a
 * failure stay unless the SDK read overwrites them. Rows are built only in the constructor, so
 * later calls to either reader change the fields but add no rows.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Collections.ObjectModel;


using HandlersStrings;

namespace MelveVik
{
    /// <summary>
    /// An immutable pair of a display label and its value, both set once by the constructor and
    /// exposed read-only.
    /// </summary>
    public class SysInfo
    {
        private string _Name;
        private string _Data;
        public string Name
        {
            get { return _Name; }
        }
        public string Data
        {
            get { return _Data; }
        }
        public SysInfo(string Name, string Data)
        {
            _Name = Name;
            _Data = Data;
        }
    }
	/// <summary>
	/// ObservableCollection raises a change notification for each Add, and every Add here happens
	/// inside the constructor.
	/// </summary>
	public class mySysInfo : ObservableCollection<SysInfo>
	{
        /// <summary>
        /// Returns true only when the file parsed and PRODUCT_NAME gave a non-empty value. A
        /// missing folder or file is logged at Verbose and any other caught failure at Error; all
        /// of these return false.
        /// </summary>
        public bool ReadSysInfoFromFile()
        {
            Global.log.TraceIn();
            bool ret = false;
            // The file sits under the common application data folder, which is the same for every
            // user on the machine.
            string fName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            fName += "\\MellaDor\\HP HotKey Support\\SysInfo.xml";
            XmlTextReader rXmlReader=null;
            try
            {
                rXmlReader = new XmlTextReader(fName);
                // With no resolver, external DTDs or entities that the file references are not
                // fetched.
                rXmlReader.XmlResolver = null;
                while (rXmlReader.Read())
                {
                    rXmlReader.MoveToElement();
                    XmlNodeType nType = rXmlReader.NodeType;
                    if (nType == XmlNodeType.Element)
                    {
                        // For each recognized element the reader steps to the next node and keeps
                        // its value only when that node is a CDATA section; plain text content or
                        // an empty element leaves the field unchanged.
                        if ("KBC_REVISION" == rXmlReader.Name)
                        {
                            rXmlReader.Read();
                            if (XmlNodeType.CDATA == rXmlReader.NodeType)
                            {
                                KBCRevisionValue = rXmlReader.Value;
                            }
                        }
                        else if ("PRODUCT_NAME" == rXmlReader.Name)
                        {
                            rXmlReader.Read();
                            if (XmlNodeType.CDATA == rXmlReader.NodeType)
                            {
                                ProductNameValue = rXmlReader.Value;
                            }
                        }
                        else if ("RELEASE_DATE" == rXmlReader.Name)
                        {
                            rXmlReader.Read();
                            if (XmlNodeType.CDATA == rXmlReader.NodeType)
                            {
                                // The release date is stored separately and is shown only as part
                                // of the BIOS version row.
                                BIOSReleaseDateValue = rXmlReader.Value;
                            }
                        }
                        else if ("SERIAL_NUMBER" == rXmlReader.Name)
                        {
                            rXmlReader.Read();
                            if (XmlNodeType.CDATA == rXmlReader.NodeType)
                            {
                                SerialNumberValue = rXmlReader.Value;
                            }
                        }
                        else if ("BIOS_VERSION" == rXmlReader.Name)
                        {
                            rXmlReader.Read();
                            if (XmlNodeType.CDATA == rXmlReader.NodeType)
                            {
                                BIOSVersionValue = rXmlReader.Value;
                            }
                        }
                        else if ("PROCESSOR_NAME" == rXmlReader.Name)
                        {
                            rXmlReader.Read();
                            if (XmlNodeType.CDATA == rXmlReader.NodeType)
                            {
                                ProcessorNameValue = rXmlReader.Value;
                            }
                        }
                        else if ("TOTAL_MEMORY" == rXmlReader.Name)
                        {
                            rXmlReader.Read();
                            if (XmlNodeType.CDATA == rXmlReader.NodeType)
                            {
                                TotalMemoryValue = rXmlReader.Value;
                            }
                        }
                    }
                }
                // PRODUCT_NAME acts as the validity check: a well-formed file without it throws
                // here, the general catch logs the error, and the method returns false so the
                // constructor runs the SDK fallback.
                if (ProductNameValue.Length == 0)
                {
                    throw new Exception("Product Name not read from SysInfo.xml - assuming invalid XML");
                }
                ret = true;
            }
            catch (DirectoryNotFoundException )
            {
                Global.log.Verbose("DirectoryNotFoundException caught for: {0}", fName);
            }
            catch (FileNotFoundException )
            {
                Global.log.Verbose("FileNotFoundException caught for: {0}", fName);
            }
            catch (Exception ex)
            {
                Global.log.Error("An exception has occurred when processing {0}: {1}", fName, ex.Message);
            }
            finally
            {
                // Closing in finally releases the file on success and on every caught failure; the
                // reader stays null if its constructor threw.
                if (rXmlReader != null)
                {
                    rXmlReader.Close();
                }
            }
            Global.log.TraceOut();

            return ret;
        }

        /// <summary>
        /// The constructor fills these labels from the localized string table, or from the English
        /// fallbacks.
        /// </summary>
        private string ProductNameLabel = string.Empty;
        private string TotalMemoryLabel = string.Empty;
        private string ProcessorNameLabel = string.Empty;
        private string BIOSNameLabel = string.Empty;
        private string KeyboardRevLabel = string.Empty;
        private string SerialNumberLabel = string.Empty;

        /// <summary>
        /// Values start empty, and any value that is still empty gets no row in the collection.
        /// </summary>
        private string ProductNameValue = string.Empty;
        private string TotalMemoryValue = string.Empty;
        private string ProcessorNameValue = string.Empty;
        private string BIOSVersionValue = string.Empty;
        private string BIOSReleaseDateValue = string.Empty;
        private string KBCRevisionValue = string.Empty;
        private string SerialNumberValue = string.Empty;

        public mySysInfo()
        {
            Global.log.TraceIn();

            // Initialize for different language
            CaslStrings Strings = null;
            Strings = new CaslStrings();
            if (Strings != null)
            {
                Global.log.Verbose("Using LCID: " + Strings.CI.LCID);

                // Each label is looked up by resource key; the BIOS label heads the row that
                // combines version and release date.
                ProductNameLabel = Strings.GetString("IDS_PRODUCT_NAME");
                TotalMemoryLabel = Strings.GetString("IDS_TOTALMEMORY");
                ProcessorNameLabel = Strings.GetString("IDS_PROCESSORNAME");
                BIOSNameLabel = Strings.GetString("IDS_SYSTEMBIOS");
                KeyboardRevLabel = Strings.GetString("IDS_KEYBOARD");
                SerialNumberLabel = Strings.GetString("IDS_SERIAL_NUMBER");
            }
            else
            {
                // Hardcoded English
                Global.log.Verbose("Using hardcoded default language");
                ProductNameLabel = "Product Name ";
                TotalMemoryLabel = "Total Memory ";
                ProcessorNameLabel = "Processor Name ";
                BIOSNameLabel = "BIOS Version ";
                KeyboardRevLabel = "KBC Revision ";
                SerialNumberLabel = "Serial Number ";
            }
            if (!ReadSysInfoFromFile())
            {
                Global.log.Verbose("ReadSysInfoFromFile returned false");
                //
                // Read from SDK as a fall back method.
                //
                ReadSysInfoFromSDK();
            }

            // Rows are added in a fixed order: product, memory, processor, BIOS, keyboard
            // controller, serial number, each only when its value is non-empty.
            if (ProductNameValue.Length > 0)
            {
                Add(new SysInfo(ProductNameLabel, ProductNameValue));
            }
            if (TotalMemoryValue.Length > 0)
            {
                Add(new SysInfo(TotalMemoryLabel, TotalMemoryValue));
            }
            if (ProcessorNameValue.Length > 0)
            {
                Add(new SysInfo(ProcessorNameLabel, ProcessorNameValue));
            }
            if (BIOSVersionValue.Length > 0)
            {
                // Version and release date are joined with " - ", so version V1 with an empty date
                // gives "V1 - "; a date without a version never makes a row.
                Add(new SysInfo(BIOSNameLabel, BIOSVersionValue + " - " + BIOSReleaseDateValue));
            }
            if (KBCRevisionValue.Length > 0)
            {
                Add(new SysInfo(KeyboardRevLabel, KBCRevisionValue));
            }
            if (SerialNumberValue.Length > 0)
            {
                Add(new SysInfo(SerialNumberLabel, SerialNumberValue));
            }

            Global.log.TraceOut(this.GetType().ToString(), "mySysInfo", "Completed");

        }


        /// <summary>
        /// Each property is read in its own try, so a failing read is logged and the others still
        /// run; a field whose read throws keeps whatever value it already had.
        /// </summary>
        public void ReadSysInfoFromSDK()
        {
            Global.log.TraceIn();
            try
            {
                Global.log.Verbose("Acquiring data...");
                try
                {
                    ProductNameValue = hpCasl.Platform.ModelName;
                }
                catch (Exception ex)
                {
                    Global.log.Error("An exception has occurred when getting the product name: {0}", ex.Message);
                }
                try
                {
                    uint mem = 0;
                    uint vidmem = 0;
                    uint sysmem = 0;
                    double gb = 0;
                    double fgb;
                    double fsysmem;
                    // TotalMemory and UMAMemory are treated as megabytes, and 1024 MB or more is
                    // shown in GB with two decimals.
                    mem = hpCasl.Platform.TotalMemory;
                    Global.log.Verbose("TotalMemory: {0}", mem);
                    vidmem = hpCasl.Platform.UMAMemory;
                    Global.log.Verbose("TotalUMAMemory: {0}", vidmem);
                    // With no shared video memory only the total is shown; for example, 4096 gives
                    // "4.00 GB" and 768 gives "768 MB".
                    if (vidmem == 0)
                    {
                        if (mem >= 1024)
                        {
                            gb = mem / 1024d;
                            TotalMemoryValue = string.Format("{0:0.00} GB", gb);
                        }
                        else
                        {
                            TotalMemoryValue = string.Format("{0:0} MB", mem);
                        }
                    }
                    else
                    {
                        // With shared video memory the split is shown, and the system part decides
                        // MB or GB; total 4096 with video 256 gives system 3840 and "4.00 GB (3.75
                        // GB System + 256 MB Video)", while total 768 with video 64 gives "768 MB
                        // (704 MB System + 64 MB Video)".
                        sysmem = mem - vidmem;
                        if (sysmem >= 1024)
                        {
                            fgb = mem / 1024d;
                            fsysmem = sysmem / 1024d;
                            TotalMemoryValue = string.Format("{0:0.00} GB ({1:0.00} GB System + {2:0} MB Video)", fgb, fsysmem, vidmem);
                        }
                        else
                        {
                            TotalMemoryValue = string.Format("{0:0} MB ({1:0} MB System + {2:0} MB Video)", mem, sysmem, vidmem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Global.log.Error(this.GetType().ToString(), "mySysInfo", "An exception has occurred when getting memoryString {0}", ex.Message);
                }
                try
                {
                    ProcessorNameValue = hpCasl.Platform.ProcessorName;
                }
                catch (Exception ex)
                {
                    Global.log.Error(this.GetType().ToString(), "mySysInfo", "An exception has occurred when getting productname {0}", ex.Message);
                }
                try
                {
                    // Date and version share one try, so if reading the date throws, the version
                    // is not read and the BIOS row may be left out.
                    BIOSReleaseDateValue = hpCasl.Platform.BIOSReleaseDate;
                    BIOSVersionValue = hpCasl.Platform.BIOSVersionShort;
                }
                catch (Exception ex)
                {
                    Global.log.Error(this.GetType().ToString(), "mySysInfo", "An exception has occurred when getting biosversion {0}", ex.Message);
                }
                try
                {
                    KBCRevisionValue = hpCasl.Platform.KBCVersion;
                }
                catch (Exception ex)
                {
                    Global.log.Error(this.GetType().ToString(), "mySysInfo", "An exception has occurred when getting kbcstr {0}", ex.Message);
                }
                try
                {
                    SerialNumberValue = hpCasl.Platform.SerialNumber;
                }
                catch (Exception ex)
                {
                    Global.log.Error(this.GetType().ToString(), "mySysInfo", "An exception has occurred when getting serialnumber {0}", ex.Message);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error(this.GetType().ToString(), "mySysInfo", "An exception has occurred. Unable to create a Read data from hpcasl {0}", ex.Message);
            }
            Global.log.TraceOut();
        }


    }
}
