/*
 * Decides whether this machine holds a valid RSA-signed license and caches that result, and builds
 * license request XML describing the machine and the components it finds installed. The public
 * checks (CheckLicense, ValidateLicenseFile, RefreshLicenseStatus, GetLicenseStatus) all lead to
 * EvaluateLicense. EvaluateLicense returns the cached Status while ValidUntil lies in the future.
 * Otherwise it runs ReadLicense on the license file. If that fails, a reference file exists and at
 * least a minute has passed since the last attempt, it sends a BuildRequest document to a remote
 * service and reads the reply as a new license. All license state lives in static fields shared by
 * every instance, and InitializePaths must run before any file path is used. BuildRequest goes
 * through Instance, so a LicenseChecker must be constructed before CreateRequest or any server
 * contact.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using ZenviNia;

/// <summary>
/// Only two flags are per instance; paths, status, cache expiry and server timestamps are static,
/// so every instance sees and changes the same license state.
/// </summary>
internal class LicenseChecker
{
    /// <summary>
    /// Assigned by each constructor call, so the most recently constructed instance wins;
    /// BuildRequest calls InitializePaths through it and throws a NullReferenceException if none
    /// exists yet.
    /// </summary>
    internal static LicenseChecker Instance;

    /// <summary>
    /// Empty until InitializePaths fills it; InitializePaths only picks a first-choice folder while
    /// this is empty, but it may still replace the value with the roaming alternate folder.
    /// </summary>
    private static string licenseFolder;
    private static string licenseFilePath;
    private static string referenceFilePath;
    private static string statusFilePath;
    /// <summary>
    /// RSA public key in XML form; VerifySignature loads it into a fresh RSACryptoServiceProvider
    /// for each check.
    /// </summary>
    private static string publicKeyXml;
    /// <summary>
    /// Cache expiry: while this is later than UtcNow, EvaluateLicense returns Status without
    /// rereading the file or contacting the server.
    /// </summary>
    private static DateTime validUntil;
    /// <summary>
    /// EvaluateLicense contacts the server only when this value plus one minute is earlier than
    /// UtcNow; it is set to now before each attempt, and ValidateLicenseFile sets it to MinValue to
    /// lift the throttle.
    /// </summary>
    private static DateTime lastServerCheck;
    /// <summary>
    /// RetryLicenseCheck swaps this value in temporarily so its throttle is measured from the
    /// previous retry instead of the last normal check.
    /// </summary>
    private static DateTime previousServerCheck;
    /// <summary>
    /// Shared by three methods: LoadMacAddress writes the first non-empty hardware address,
    /// ReadLicense writes each address listed in the license, and IsMacAddressPresent compares
    /// whatever value is current.
    /// </summary>
    internal static string MacAddress = "";
    internal static string LicenseElementName;
    internal static string MacAddressElementName = StringTable.hdl(17827);
    internal static string RootElementName = StringTable.hdl(17835);
    internal static string ProductAttributeName = StringTable.hdl(17852);
    internal static string VersionAttributeName = StringTable.hdl(17984);
    /// <summary>
    /// Starts as Failed; ReadLicense sets Licensed, RetryLicenseCheck may set Trial, and
    /// ForceRecheck and the validation paths reset it to Failed.
    /// </summary>
    internal static LicenseStatus Status = LicenseStatus.Failed;
    /// <summary>
    /// Cleared at the start of each evaluation that misses the cache; when set and no server call
    /// is made, EvaluateLicense shows the returned message in a message box.
    /// </summary>
    internal static bool ShowWarning = false;
    /// <summary>
    /// Dates validUntil one day back and lastServerCheck two minutes back, so the first
    /// EvaluateLicense neither hits the cache nor is held back by the one-minute server throttle.
    /// </summary>
    static LicenseChecker()
    {
        licenseFolder = "";
        licenseFilePath = "";
        referenceFilePath = "";
        statusFilePath = "";
        publicKeyXml = StringTable.hdl(30077);
        validUntil = DateTime.UtcNow.AddDays(-1.0);
        lastServerCheck = DateTime.UtcNow.AddMinutes(-2.0);
        previousServerCheck = lastServerCheck;
        MacAddress = StringTable.hdl(30326);
        LicenseElementName = StringTable.hdl(31232);
    }

    /// <summary>
    /// Holds the result of the last directory comparison made by IsInTempFolder; it is not updated
    /// when that method returns early.
    /// </summary>
    private bool isInTempFolder;

    /// <summary>
    /// Set to true before any path work, so a call that throws leaves the paths partly set and
    /// later calls return true without retrying.
    /// </summary>
    private bool pathsInitialized;

    private static DateTime ValidUntil
    {
        get { return validUntil; }
        set { validUntil = value; }
    }

    /// <summary>
    /// Registers the new object as the shared Instance used by the static request builder.
    /// </summary>
    public LicenseChecker()
    {
        Instance = this;
    }

    /// <summary>
    /// Prints a message that includes the license folder, then opens that folder through the shell.
    /// On macOS it starts one program with the folder inside its arguments; elsewhere it hands the
    /// folder path straight to the shell. It does not call InitializePaths, so the folder is
    /// whatever an earlier call set, or empty if none ran. Any failure to start a process is
    /// swallowed.
    /// </summary>
    internal void OpenPurchasePage()
    {
        string message = StringTable.hdl(8397) + licenseFolder;
        valleBex.printMessage(message);
        bool running = false;
        // HostUtils.RunningOnOSX selects the macOS launch form below.
        running = Rhino.Runtime.HostUtils.RunningOnOSX;
        try
        {
            if (running)
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(StringTable.hdl(11535), StringTable.hdl(11716) + licenseFolder + StringTable.hdl(10301)) { UseShellExecute = true });
            }
            else
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(StringTable.hdl(10303), licenseFolder) { UseShellExecute = true });
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Walks the network interfaces in the order the OS returns them and keeps the first whose
    /// PhysicalAddress text is non-empty. Empty values are still assigned along the way, so if no
    /// interface has an address, MacAddress ends up empty (or unchanged when there are no
    /// interfaces at all) and a message is printed.
    /// </summary>
    internal static void LoadMacAddress()
    {
        try
        {
            System.Net.NetworkInformation.NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            for (int i = 0; i < nics.Length; i++)
            {
                string mac = nics[i].GetPhysicalAddress().ToString();
                MacAddress = mac;
                // PhysicalAddress.ToString gives the address as uppercase hex digits without
                // separators; interfaces such as loopback give an empty string and are skipped
                // here.
                if (MacAddress != null && MacAddress != string.Empty)
                {
                    return;
                }
            }
            valleBex.printMessage(StringTable.hdl(10929));
        }
        catch (Exception e) 
        {
            valleBex.printMessage(StringTable.hdl(11090) + e.StackTrace);
            valleBex.printMessage(e.Message);
            valleBex.printMessage(StringTable.hdl(10929));
        }
    }

    /// <summary>
    /// Returns true when any interface with a non-empty physical address matches MacAddress
    /// case-insensitively, so a license written with lowercase hex still matches. Exceptions while
    /// enumerating are printed and count as no match.
    /// </summary>
    internal static bool IsMacAddressPresent()
    {
        try
        {
            System.Net.NetworkInformation.NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            for (int i = 0; i < nics.Length; i++)
            {
                string mac = nics[i].GetPhysicalAddress().ToString();
                if (mac == null || mac == string.Empty)
                    continue;

                // string.Compare with ignoreCase true returns 0 on a case-insensitive match.
                if (string.Compare(MacAddress, mac, true) == 0)
                    return true;
            }
            return false;
        }
        catch (Exception e)
        {
            valleBex.printMessage(StringTable.hdl(13505) + e.StackTrace);
            valleBex.printMessage(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Acts on licenseFilePath without calling InitializePaths; before paths are set the path is
    /// empty, File.Exists returns false and nothing is deleted.
    /// </summary>
    internal static bool DeleteLicenseFileIfExists()
    {
        bool exi = File.Exists(licenseFilePath);
        if (exi)
        {
            File.Delete(licenseFilePath);
            valleBex.printMessage(StringTable.hdl(13498));
            return true;
        }
        return false;
    }
    /// <summary>
    /// Shows the licence request dialog modally; the dialog builds the request when it opens.
    /// </summary>
    internal static void ShowLicenseRequest()
    {
        using (var dialog = new ZenviNia.Forms.requestLicense())
            dialog.ShowDialog(Rhino.RhinoApp.MainApplicationWindow);
    }
    /// <summary>
    /// Passes zero minutes, which selects the full request mode of BuildRequest: component scan,
    /// 32-day expiry, clipboard copy and file write.
    /// </summary>
    internal static string CreateRequest(string title, string label)
    {
        return BuildRequest(title, label, 0);
    }
    /// <summary>
    /// Has two modes chosen by minutes. With minutes above zero it emits machine identity plus one
    /// product element that expires that many minutes from now, and returns the indented XML
    /// without touching disk or scanning for components. With zero it adds one element per
    /// component found across several install locations, copies the XML to the clipboard and writes
    /// it to disk.
    /// </summary>
    private static string BuildRequest(string title, string label, int minutes)
    {
        // Requires Instance to be set; InitializePaths fills licenseFilePath, which is the output
        // file used below.
        Instance.InitializePaths();

        // Empty arguments fall back to the application settings for product name and version.
        string edition = string.IsNullOrEmpty(title) ? ResourceStrings.AppSettingsFileName : title;
        string version = string.IsNullOrEmpty(label) ? ResourceStrings.DisplayName : label;

        // Refreshes MacAddress from hardware, because ReadLicense may have left it holding an
        // address read from the license file.
        LoadMacAddress();
        string filename = licenseFilePath;
        var document = new System.Xml.XmlDocument();
        var declaration = document.CreateXmlDeclaration(StringTable.hdl(13660), null, null);
        document.AppendChild(declaration);

        var license = document.CreateElement(RootElementName);
        document.AppendChild(license);

        var installname = document.CreateElement(StringTable.hdl(13668));
        installname.InnerText = StringTable.hdl(13675);
        // The default text set above stays in place if reading Environment.MachineName throws.
        try
        {
            installname.InnerText = Environment.MachineName;
        }
        catch (Exception) 
        {
        }

        license.AppendChild(installname);
        var domainnameNode = document.CreateElement(StringTable.hdl(13683));
        domainnameNode.InnerText = Environment.UserDomainName;
        license.AppendChild(domainnameNode);

        var NICNode = document.CreateElement(MacAddressElementName);
        NICNode.InnerText = MacAddress;
        license.AppendChild(NICNode);

        // Expiry is 32 days from now unless minutes is given; for example, at 10:00 UTC with
        // minutes 25 the expiry becomes 10:25 UTC the same day.
        DateTime date = DateTime.UtcNow;
        DateTime expireDate = date.AddDays(32.0);
        if (minutes > 0)
            expireDate = date.AddMinutes(minutes);
        var dateNode = document.CreateElement(cq.bab(StringTable.hdl(13569)));
        dateNode.InnerText = valleBex.ggDateToString(date, false);
        license.AppendChild(dateNode);

        System.Xml.XmlTextWriter writer;
        // done records each product name already emitted so that every product appears once across
        // all scanned sources; rehints maps product names to plug-in GUIDs for GetPluginVersion.
        HashSet<string> done = new HashSet<string>();
        Dictionary<string, Guid> rehints = new Dictionary<string, Guid>();

        string expires;
        // Short request mode: the expiry text carries both date and time (the true flag), the
        // version attribute always comes from DisplayName rather than label, and the method
        // returns here.
        if (minutes > 0)
        {
            expires = StringTable.hdl(13769) + valleBex.ggDateToString(expireDate, true);
            XmlElement child = document.CreateElement(LicenseElementName);
            child.SetAttribute(ProductAttributeName, edition);
            child.SetAttribute(VersionAttributeName, ResourceStrings.DisplayName);
            child.InnerText = expires;
            license.AppendChild(child);

            System.IO.StringWriter sw = new System.IO.StringWriter();
            writer = new System.Xml.XmlTextWriter(sw);
            writer.Formatting = System.Xml.Formatting.Indented;
            document.WriteTo(writer);
            writer.Flush();
            writer.Close();
            return sw.ToString();
        }
        string contents = "";
        // If a license file already exists, the request is written under the same path with an
        // extra suffix instead, deleting any older request of that name first, so the existing
        // license is kept.
        if (File.Exists(filename))
        {
            filename += StringTable.hdl(13770);
            if (File.Exists(filename))
                File.Delete(filename);
        }

        string name = "";
        string expireDateStr = valleBex.ggDateToString(expireDate, false);
        

        // The requested edition is emitted first; one specific product name gets a fixed text
        // instead of an expiry date, and the same rule is used for every scanned entry below.
        if (!string.IsNullOrEmpty(edition) && !done.Contains(edition))
        {
            XmlElement child = document.CreateElement(LicenseElementName);
            child.SetAttribute(ProductAttributeName, edition);
            child.SetAttribute(VersionAttributeName, version);
            child.InnerText = string.Compare(edition, StringTable.hdl(13782), true) == 0 ? StringTable.hdl(13790) : StringTable.hdl(13769) + expireDateStr;
            license.AppendChild(child);
            _ = done.Add(edition);
        }

        // Directories to scan for component files, starting with the folder of the running
        // assembly; the HashSet drops duplicate paths.
        HashSet<string> patharray = new HashSet<string>();
        name = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        _ = patharray.Add(name);

        List<string> pathList = new List<string>();
        // Candidate roots are both Program Files folders and a local application data folder plus
        // each of its subdirectories; within each root, subfolders whose lowercased name starts
        // with a fixed prefix are added to the scan set.
        pathList.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringTable.hdl(13794)));
        pathList.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringTable.hdl(13794)));
        string sublocal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringTable.hdl(13823), StringTable.hdl(13914));
        pathList.Add(sublocal);
        if (Directory.Exists(sublocal))
            pathList.AddRange(Directory.GetDirectories(sublocal));

        foreach (string path in pathList)
        {
            if (Directory.Exists(path))

            {
                DirectoryInfo dir = new DirectoryInfo(path);
                {
                    foreach (var sub in dir.GetDirectories())
                    {
                        if (sub.Name.ToLower().StartsWith(StringTable.hdl(12428)))
                            _ = patharray.Add(sub.FullName);
                    }
                }
            }
        }

        // Searches a roaming application data folder recursively, but only keeps files whose name
        // starts with the component prefix or equals the special product name.
        string rhinoScriptsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.hdl(12661), StringTable.hdl(12549));
        if (Directory.Exists(rhinoScriptsPath))
        {
            var scriptsDir = new DirectoryInfo(rhinoScriptsPath);
            var allFiles = scriptsDir.GetFiles(StringTable.hdl(12558), SearchOption.AllDirectories);
            foreach (var file in allFiles)
            {
                string move = Path.GetFileNameWithoutExtension(file.Name);
                // Skips the edition already emitted and any name seen earlier; the edition
                // comparison ignores case while done is case-sensitive.
                if ((string.Compare(edition, move, true) == 0) || done.Contains(move))
                    continue;
                if (move.StartsWith(StringTable.hdl(12578)) || (string.Compare(move, StringTable.hdl(13782), true) == 0))
                {
                    XmlElement scriptNode = document.CreateElement(LicenseElementName);
                    scriptNode.SetAttribute(ProductAttributeName, move);

                    string actual = GetPluginVersion(move, file.FullName, rehints);
                    scriptNode.SetAttribute(VersionAttributeName, actual);
                    scriptNode.InnerText = string.Compare(move, StringTable.hdl(13782), true) == 0 ? StringTable.hdl(13790) : StringTable.hdl(13769) + expireDateStr;
                    license.AppendChild(scriptNode);
                    _ = done.Add(move);
                }
            }
        }

        // Each collected directory is searched at top level only, and every matching file is added
        // with no prefix filter, unless its name was already emitted.
        foreach (string path in patharray)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            if (dir == null)
                continue;
            var files = dir.GetFiles(StringTable.hdl(12558));
            foreach (var file in files)
            {
                string move = Path.GetFileNameWithoutExtension(file.Name);
                if ((string.Compare(edition, move, true) == 0) || done.Contains(move))
                    continue;

                XmlElement scriptNode = document.CreateElement(LicenseElementName);
                scriptNode.SetAttribute(ProductAttributeName, move);

                string actual = GetPluginVersion(move, file.FullName, rehints);
                scriptNode.SetAttribute(VersionAttributeName, actual);
                scriptNode.InnerText = string.Compare(move, StringTable.hdl(13782), true) == 0 ? StringTable.hdl(13790) : StringTable.hdl(13769) + expireDateStr;
                license.AppendChild(scriptNode);
                _ = done.Add(move);
            }
        }

        string exPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringTable.hdl(12721));
        if (Directory.Exists(exPath))
        {
            DirectoryInfo dirEx = new DirectoryInfo(exPath);
            // Subfolders are visited in descending name order, so with names ending in 7 and 8 the
            // one ending in 8 is examined first; the loop stops after the first file found.
            foreach (var sub in dirEx.GetDirectories().OrderByDescending(n => n.Name))
            {
                if (sub.Name.ToLower().Contains(StringTable.hdl(12728)))
                {
                    name = Path.Combine(dirEx.FullName, StringTable.hdl(12878), StringTable.hdl(12886));
                    if (!Directory.Exists(name))
                        name = Path.Combine(dirEx.FullName, StringTable.hdl(12878), StringTable.hdl(12848));
                    if (Directory.Exists(name))
                    {
                        string fullpath = Path.Combine(name, StringTable.hdl(13045));
                        if (!File.Exists(fullpath))
                        {
                            fullpath = Path.Combine(name, StringTable.hdl(12940));
                        }
                        if (File.Exists(fullpath))
                        {
                            XmlElement scriptNode = document.CreateElement(LicenseElementName);
                            scriptNode.SetAttribute(ProductAttributeName, StringTable.hdl(12886));
                            try
                            {
                                // Assembly.LoadFrom loads the file into the current process to
                                // read its version; if loading fails, a fixed text is used as the
                                // version instead.
                                var ass = System.Reflection.Assembly.LoadFrom(fullpath);
                                scriptNode.SetAttribute(VersionAttributeName, ass.GetName().Version.ToString());
                            }
                            catch (Exception)
                            {
                                scriptNode.SetAttribute(VersionAttributeName, StringTable.hdl(12973));
                            }
                            scriptNode.InnerText = StringTable.hdl(13769) + expireDateStr;
                            license.AppendChild(scriptNode);
                            break;
                        }
                    }
                }
            }
        }
        // Uses a second Program Files subfolder, or a fixed path when that subfolder does not
        // exist.
        name = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringTable.hdl(12982));
        if (!Directory.Exists(name)) 
            name = StringTable.hdl(13135);
        if (Directory.Exists(name))
        {
            DirectoryInfo dirEx = new DirectoryInfo(name);
            foreach(var f in dirEx.GetFiles(StringTable.hdl(15683)))
            {
                if (f.Name.StartsWith(StringTable.hdl(12578), true, System.Globalization.CultureInfo.CurrentCulture))
                {
                    // Drops the last four characters (a dot and three-letter extension), then
                    // drops four more if they parse as an integer; for example Name1234.ext
                    // becomes Name. Names shorter than eight characters make Substring throw, and
                    // the empty catch below then skips that file.
                    string exe = f.Name.Substring(0, f.Name.Length - 4);
                    try
                    {
                        string exe2 = exe.Substring(0, exe.Length - 4);
                        int x;
                        if (int.TryParse(exe.Substring(exe.Length - 4, 4), out x))
                        {
                            exe = exe2;
                        }
                        // HashSet.Add returns false for a name already present, so each product is
                        // emitted once.
                        if (done.Add(exe))
                        {
                            XmlElement scriptNode = document.CreateElement(LicenseElementName);
                            scriptNode.SetAttribute(ProductAttributeName, exe);
                            try
                            {
                                var ass = System.Reflection.Assembly.LoadFrom(f.FullName);
                                scriptNode.SetAttribute(VersionAttributeName, ass.GetName().Version.ToString());
                            }
                            catch (Exception)
                            {
                                scriptNode.SetAttribute(VersionAttributeName, StringTable.hdl(12973));
                            }
                            scriptNode.InnerText = StringTable.hdl(13769) + expireDateStr;
                            license.AppendChild(scriptNode);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        string output = document.OuterXml;
        string returnValue = StringTable.hdl(15703);
        try
        {
            // The same document is rendered twice, once to a string for the return value and
            // clipboard, once to the output file in UTF-8; a clipboard failure is ignored so the
            // file is still written.
            System.IO.StringWriter sw = new System.IO.StringWriter();
            writer = new System.Xml.XmlTextWriter(sw);
            writer.Formatting = System.Xml.Formatting.Indented;
            document.WriteTo(writer);
            contents = returnValue = sw.ToString();
            try
            {
                System.Windows.Forms.Clipboard.SetText(returnValue);
            }
            catch
            {
            }

            writer = new System.Xml.XmlTextWriter(filename, System.Text.Encoding.UTF8);
            writer.Formatting = System.Xml.Formatting.Indented;
            document.WriteTo(writer);
            writer.Flush();
            writer.Close();
            return contents;
        }
        catch (Exception e)
        {
            valleBex.printMessage(StringTable.hdl(15654) + e.StackTrace);
            valleBex.printMessage(e.Message);
            return e.Message;
        }
    }

    /// <summary>
    /// Returns the version Rhino reports for the plug-in when rehints holds a GUID for the name,
    /// otherwise the version stored in the assembly metadata of fullpath. The do/while(false) acts
    /// as a breakable block. Any exception is swallowed, and a fixed fallback text is returned when
    /// no version was found.
    /// </summary>
    private static string GetPluginVersion(string name, string fullpath, Dictionary<string, Guid> rehints)
    {
        string vers = "";
        do
        {
            try
            {
                var plugin = Rhino.RhinoApp.GetPlugInObject(name);
                Guid guid;
                if (rehints.TryGetValue(name, out guid))
                {
                    // PlugIn.GetPlugInInfo can return null for an unknown GUID, in which case the
                    // assembly file is read instead.
                    var info = Rhino.PlugIns.PlugIn.GetPlugInInfo(guid);
                    if (info != null)
                    {
                        return info.Version;
                    }
                }
                if (!string.IsNullOrEmpty(vers))
                    break;
                var ass = System.Reflection.Assembly.LoadFrom(fullpath);
                vers = ass.GetName().Version.ToString();
            }
            catch
            {
            }
        } while (false);
        if (!string.IsNullOrEmpty(vers))
            return vers;
        return StringTable.hdl(16231);
    }    
    
    
    internal static void Placeholder()
    {
    }

    /// <summary>
    /// Returns true unconditionally, whatever the license state.
    /// </summary>
    internal static bool IsAlwaysAllowed()
    {
        return true;
    }

    /// <summary>
    /// Outcomes of a check: the shown code returns Failed, Licensed, NoLicense, MissingData,
    /// InvalidSignature and Denied, and stores Trial in Status; EvaluateLicense returns immediately
    /// when Status is Restricted.
    /// </summary>
    internal enum LicenseStatus
    {
        Failed,
        Licensed,
        Trial,
        NoLicense,
        MissingData,
        InvalidSignature,
        Restricted,
        Denied,
    }

    /// <summary>
    /// Evaluates with server contact allowed and no explicit product, printing the accompanying
    /// message only when the result is not Licensed.
    /// </summary>
    internal LicenseStatus CheckLicense()
    {
        string returnMessage = "";
        var returnValue = CheckStatus(true, "", ref returnMessage);
        if (returnValue != LicenseStatus.Licensed && !string.IsNullOrEmpty(returnMessage))
            valleBex.printMessage(returnMessage);

        return returnValue;
    }
    /// <summary>
    /// Chooses which product a check is about. If the reference file exists and either the license
    /// file contains a marker text or the reference marks itself with a matching attribute, that
    /// marker is passed on as the product name, so ReadLicense looks for that product's entry
    /// instead of the default edition. Otherwise the default evaluation runs. A failure on the
    /// marker paths also resets Status to Failed.
    /// </summary>
    internal LicenseStatus ValidateLicenseFile()
    {
        InitializePaths();

        string returnMessage = "";

        if (File.Exists(referenceFilePath))
        {
            if (File.Exists(licenseFilePath) && File.ReadAllText(licenseFilePath).Contains(StringTable.hdl(16148)))
            {
                var returnValue = EvaluateLicense(true, StringTable.hdl(16148), ref returnMessage);
                if (returnValue != LicenseStatus.Licensed && !string.IsNullOrEmpty(returnMessage))
                {
                    Status = LicenseStatus.Failed;
                    valleBex.printMessage(returnMessage);
                }
                return returnValue;
            }

            // A reference file that is not well-formed XML makes LoadXml throw, and nothing in
            // this method catches it.
            StreamReader sr = new StreamReader(referenceFilePath, System.Text.Encoding.UTF8);
            string reference = sr.ReadToEnd();
            sr.Close();
            System.Xml.XmlDocument refDocument = new System.Xml.XmlDocument();
            refDocument.LoadXml(reference);
            System.Xml.XmlNodeList list = refDocument.GetElementsByTagName(StringTable.hdl(16190));
            if (list.Count > 0)
            {
                System.Xml.XmlAttribute vAttrib = list[0].Attributes[StringTable.hdl(14437)];
                if (vAttrib != null && string.Compare(vAttrib.Value, StringTable.hdl(14453), true) == 0)
                {
                    // MinValue plus one minute is always earlier than now, so the following
                    // evaluation is allowed to contact the server at once.
                    lastServerCheck = DateTime.MinValue;
                    var returnValue = EvaluateLicense(true, StringTable.hdl(16148), ref returnMessage);
                    if (returnValue != LicenseStatus.Licensed && !string.IsNullOrEmpty(returnMessage))
                    {
                        Status = LicenseStatus.Failed;
                        valleBex.printMessage(returnMessage);
                    }
                    return returnValue;
                }
            }
        }
        var returnValue2 = EvaluateLicense(true, "", ref returnMessage);
        if (returnValue2 != LicenseStatus.Licensed && !string.IsNullOrEmpty(returnMessage))
        {
            valleBex.printMessage(returnMessage);
        }
        return returnValue2;
    }

    /// <summary>
    /// Unlike CheckLicense, it prints any returned message even when the result is Licensed.
    /// </summary>
    internal LicenseStatus RefreshLicenseStatus()
    {
        string returnMessage = "";
        var returnValue = RetryLicenseCheck(ref returnMessage);
        if (!string.IsNullOrEmpty(returnMessage))
            valleBex.printMessage(returnMessage);

        return returnValue;
    }

    /// <summary>
    /// Trial results are reported as Licensed. For any other non-licensed result, it expires the
    /// cache and temporarily uses previousServerCheck as the throttle time. It then checks a fixed
    /// product name, and a Licensed answer there marks Status as Trial and reports Licensed.
    /// Afterwards lastServerCheck is restored and previousServerCheck set to now. Example: a retry
    /// at 10:00:00 blocks server contact for a retry at 10:00:30, because 10:01:00 is not yet past,
    /// but allows one at 10:01:30.
    /// </summary>
    internal LicenseStatus RetryLicenseCheck(ref string returnMessage)
    {
        var returnValue = EvaluateLicense(true, "", ref returnMessage);
        switch (returnValue)
        {
            case LicenseStatus.Licensed:
                break;

            case LicenseStatus.Trial:
                {
                    returnMessage = "";
                    return LicenseStatus.Licensed;
                }

            default:

                returnMessage = "";

                ValidUntil = DateTime.UtcNow.AddMinutes(-1.0);
                DateTime orig = lastServerCheck;
                lastServerCheck = previousServerCheck;
                if (CheckStatus(true, StringTable.hdl(14349), ref returnMessage) == LicenseStatus.Licensed)
                {
                    Status = LicenseStatus.Trial;
                    returnValue = LicenseStatus.Licensed;
                }
                // Restoring the saved value discards any timestamp written during the nested
                // check, so the normal throttle is unaffected by the retry.
                lastServerCheck = orig;
                previousServerCheck = DateTime.UtcNow;

                break;
        }
        return returnValue;
    }
    /// <summary>
    /// Path in the system temp folder whose file name comes from cq.bab applied to a table string.
    /// </summary>
    internal string GetTempLicensePath()
    {
        return Path.Combine(Path.GetTempPath(), cq.bab(StringTable.hdl(14538)));
    }

    /// <summary>
    /// True only when running as Rhino.Inside and the host process name, lowercased, contains a
    /// fixed token; the process name comes from HostUtils.GetCurrentProcessInfo.
    /// </summary>
    internal bool IsHostedInRhinoInside()
    {

        string name = "";
        Rhino.Runtime.HostUtils.GetCurrentProcessInfo(out name, out _);
        if (Rhino.Runtime.HostUtils.RunningAsRhinoInside)
        {
            if (name.ToLower().Contains(StringTable.hdl(15150)))
                return true;
        }

        return false;
    }


    /// <summary>
    /// Returns true at once when hosted as checked above; an empty path returns false without
    /// updating the field. Otherwise the directory part of path is compared case-insensitively with
    /// GetTempLicensePath, and the result is both stored and returned.
    /// </summary>
    internal bool IsInTempFolder(string path)
    {
        do
        {
            if (IsHostedInRhinoInside())
                return true;

            if (string.IsNullOrEmpty(path))
                break;

            string dir = Path.GetDirectoryName(path);
            string temp = GetTempLicensePath();
            bool retVal;
            return isInTempFolder = retVal = string.Compare(temp, dir, true) == 0;
        } while (false);

        return false;
    }

    internal LicenseStatus GetLicenseStatus(ref string returnMessage)
    {
        return CheckStatus(true, "", ref returnMessage);
    }

    /// <summary>
    /// A Trial result resets Status to Failed and evaluates once more, so the caller receives the
    /// second result.
    /// </summary>
    private LicenseStatus CheckStatus(bool allowConnection, string newLicenseKey, ref string returnMessage)
    {
        var returnValue = EvaluateLicense(allowConnection, newLicenseKey, ref returnMessage);
        switch (returnValue)
        {
            case LicenseStatus.Trial:
                {
                    Status = LicenseStatus.Failed;
                    returnValue = EvaluateLicense(allowConnection, newLicenseKey, ref returnMessage);
                    break;
                }
        }
        return returnValue;
    }

    /// <summary>
    /// Accepts a directory only if it exists and lacks the ReadOnly attribute; no test write is
    /// made, so access rights are not checked. Exceptions count as not writable.
    /// </summary>
    private bool IsWritableDirectory(string path)
    {
        do
        {
            if (string.IsNullOrEmpty(path))
                break;

            if (!Directory.Exists(path))
                break;

            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                if(!dir.Exists)
                    break;
                if ((dir.Attributes).HasFlag(System.IO.FileAttributes.ReadOnly))
                    break;

                return true;
            }
            catch
            {
            }
        } while (false);
        return false;
    }


    /// <summary>
    /// Resolves the license folder once per instance. It takes the first base folder that passes
    /// IsWritableDirectory among common, roaming and local application data, the last being used
    /// even if it fails the check. If that folder cannot be created, it falls back to the roaming
    /// one. If the license file is absent there but the roaming folder holds a license or reference
    /// file, it switches to roaming. The reference and status paths always follow the final folder.
    /// </summary>
    internal bool InitializePaths()
    {
        if (pathsInitialized)
            return true;

        try
        {
            // Set before the work so a second call, even after an exception, returns at once.
            pathsInitialized = true;
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            HashSet<string> vals = new HashSet<string>();
            if (!IsWritableDirectory(path))
            {
                if (!string.IsNullOrEmpty(path))
                    vals.Add(path);
                path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (!IsWritableDirectory(path))
                {
                    if (!string.IsNullOrEmpty(path))
                        vals.Add(path);
                    path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    IsWritableDirectory(path);
                }
            }
            // Keeps a folder chosen by an earlier instance, since licenseFolder is static while
            // pathsInitialized is per instance.
            if (string.IsNullOrEmpty(licenseFolder))
                licenseFolder = Path.Combine(path, StringTable.hdl(1679));
            string alternate = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.hdl(1679));

            if (!Directory.Exists(licenseFolder))
            {
                try
                {
                    Directory.CreateDirectory(licenseFolder);
                }
                catch (Exception)
                {
                    licenseFolder = alternate;
                    if (!Directory.Exists(licenseFolder))
                    {
                        try
                        {
                            Directory.CreateDirectory(licenseFolder);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            licenseFilePath = Path.Combine(licenseFolder, StringTable.hdl(1710));
            // Example: common data is writable but the only license sits in roaming data, so
            // roaming becomes the folder and the license is found.
            if (!File.Exists(licenseFilePath))
            {
                if (File.Exists(Path.Combine(alternate, StringTable.hdl(1710))) || File.Exists(Path.Combine(alternate, StringTable.hdl(1843))))
                {
                    licenseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.hdl(1679));
                    licenseFilePath = Path.Combine(licenseFolder, StringTable.hdl(1710));
                }
            }
            referenceFilePath = Path.Combine(licenseFolder, StringTable.hdl(1843));
            statusFilePath = Path.Combine(licenseFolder, StringTable.hdl(1997));
        }
        catch (Exception e)
        {
            valleBex.printMessage(StringTable.hdl(2014) + e.Message + StringTable.hdl(2027) + e.StackTrace);
            return false;
        }
        return true;
    }
    /// <summary>
    /// Order of checks: paths, then Restricted and the ValidUntil cache, then the license on disk
    /// through ReadLicense. Only if that is not Licensed does it try the server, which is throttled
    /// to once a minute and needs a reference file and allowConnection. newLicenseKey is passed to
    /// ReadLicense and BuildRequest as the product name.
    /// </summary>
    private LicenseStatus EvaluateLicense(bool allowConnection, string newLicenseKey, ref string returnMessage)
    {
        InitializePaths();
        if (Status == LicenseStatus.Restricted)
            return Status;
        if (ValidUntil > DateTime.UtcNow)
            return Status;
        ShowWarning = false;

        var returnValue = ReadLicense("", newLicenseKey, ref returnMessage);
        if (returnValue == LicenseStatus.Licensed)
            return returnValue;
        try
        {
            // Example: after an attempt at 10:00:00, the next one is allowed only once UtcNow
            // passes 10:01:00.
            DateTime lastCheck = lastServerCheck.AddMinutes(1.0);
            if (File.Exists(referenceFilePath) && allowConnection && lastCheck < DateTime.UtcNow)
            {
                // Stamped before the request, so an attempt that fails or throws also starts the
                // one-minute wait.
                lastServerCheck = DateTime.UtcNow;
                StreamReader sr = new StreamReader(referenceFilePath, System.Text.Encoding.UTF8);
                string reference = sr.ReadToEnd();
                sr.Close();
                System.Xml.XmlDocument refDocument = new System.Xml.XmlDocument();
                refDocument.LoadXml(reference);
                System.Xml.XmlNodeList list = refDocument.GetElementsByTagName(StringTable.hdl(2034));
                // The key defaults to a fixed text and is replaced by the first matching element
                // of the reference file; the display name printed to the user falls back to the
                // key.
                string licenseKey = StringTable.hdl(1931);
                if (list.Count > 0)
                    licenseKey = list[0].InnerText;
                string testName = licenseKey;
                list = refDocument.GetElementsByTagName(StringTable.hdl(1952));
                if (list.Count > 0)
                    testName = list[0].InnerText;

                // Turns off the HTTP 100-continue handshake for requests made through
                // ServicePointManager.
                System.Net.ServicePointManager.Expect100Continue = false;
                try
                {
                    System.ServiceModel.EndpointAddress endpoint = new System.ServiceModel.EndpointAddress(StringTable.hdl(102));
                    System.ServiceModel.BasicHttpBinding binding = new System.ServiceModel.BasicHttpBinding();
                    binding.UseDefaultWebProxy = true;
                    using (ZenviNia.MellaVex.LanvaRio client = new ZenviNia.MellaVex.LanvaRio(binding, endpoint))
                    {
                        if (client != null)
                        {
                            valleBex.printMessage(StringTable.hdl(10) + testName + StringTable.hdl(42));
                            // Defaults to 25 and may be overridden from the reference file; a
                            // non-numeric value makes int.Parse throw into the outer catch. The
                            // value is passed as the minutes argument of BuildRequest, so the
                            // requested entry expires that many minutes from now.
                            int renewHours = 25;
                            list = refDocument.GetElementsByTagName(StringTable.hdl(231));
                            if (list.Count > 0)
                            {
                                renewHours = int.Parse(list[0].InnerText);
                            }
                            var doc = BuildRequest(newLicenseKey, "", renewHours);
                            try
                            {
                                var msp = ResourceStrings.AppSettingsFileName;
                                // Close is attempted first and Abort used if it throws, so the
                                // channel is released either way.
                                string output = client.LicenseRequest(licenseKey, doc, msp, Environment.UserName);
                                try
                                {
                                    client.Close();
                                }
                                catch (Exception)
                                {
                                    client.Abort();
                                }
                                // A reply starting with the expected prefix is taken as license
                                // XML. The file is replaced, ignoring write errors, and the reply
                                // text itself is then read, so a failed write still lets this
                                // session become licensed.
                                if (output.StartsWith(StringTable.hdl(3083)))
                                {
                                    try
                                    {
                                        File.Delete(licenseFilePath);
                                        StreamWriter sw = new StreamWriter(licenseFilePath, false, System.Text.Encoding.UTF8);
                                        sw.Write(output);
                                        sw.Flush();
                                        sw.Close();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    returnValue = ReadLicense(output, newLicenseKey, ref returnMessage);
                                    if (returnValue == LicenseStatus.Licensed)
                                    {
                                        valleBex.printMessage(StringTable.hdl(3095) + renewHours.ToString() + StringTable.hdl(3121));
                                    }
                                    else
                                    {
                                        if (string.IsNullOrEmpty(returnMessage))
                                            returnMessage = StringTable.hdl(3853);
                                    }
                                }
                                else if (output.ToUpper().Contains(StringTable.hdl(4047)))
                                {
                                    returnValue = LicenseStatus.Denied;
                                    returnMessage = output;
                                }
                            }
                            catch (Exception e)
                            {
                                valleBex.printMessage(StringTable.hdl(4076) + e.Message + StringTable.hdl(2468) + e.StackTrace);
                                client.Abort();
                            }
                        }
                        else
                        {
                            valleBex.printMessage(StringTable.hdl(4203));
                        }
                    }
                }
                catch (Exception e)
                {
                    valleBex.printMessage(StringTable.hdl(4125) + e.Message + StringTable.hdl(2468) + e.StackTrace);
                }
            }
            else
            {
                // Reached when no server attempt is allowed.
                if (ShowWarning)
                {
                    string message = StringTable.hdl(4135);
                    System.Windows.Forms.MessageBox.Show(returnMessage, message, System.Windows.Forms.MessageBoxButtons.OK);
                }

                switch (returnValue)
                {
                    case LicenseStatus.Failed:
                        {
                            // A Failed result also expires the cache, so the next call rereads the
                            // license instead of returning a cached state.
                            ForceRecheck();
                            break;
                        }
                }
            }
        }
        catch (Exception e)
        {
            // Any unexpected error is printed with its stack trace, and the result from
            // ReadLicense is returned unchanged.
            returnMessage = StringTable.hdl(4289) + e.Message + StringTable.hdl(2468) + e.StackTrace + StringTable.hdl(7318);
            valleBex.printMessage(returnMessage);
        }
        return returnValue;
    }

    /// <summary>
    /// Checks the enveloped XML signature against the embedded public key. The first element with a
    /// fixed name and namespace is used; if none exists, the null node makes LoadXml throw, and
    /// that is reported as a missing signature. A failed CheckSignature gives a separate message.
    /// </summary>
    private bool VerifySignature(System.Xml.XmlDocument document, ref string errorMessage)
    {
        var rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
        rsa.FromXmlString(publicKeyXml);
        System.Security.Cryptography.Xml.SignedXml signedXml = new System.Security.Cryptography.Xml.SignedXml(document);
        try
        {
            System.Xml.XmlNodeList nodeList = document.GetElementsByTagName(StringTable.hdl(7455), StringTable.hdl(7458));
            System.Xml.XmlNode node = nodeList[0];

            signedXml.LoadXml((System.Xml.XmlElement)node);
        }
        catch
        {
            errorMessage = StringTable.hdl(7560);
            return false;
        }
        if (!signedXml.CheckSignature(rsa))
        {
            errorMessage = StringTable.hdl(6763);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Reads the license from the given text, or from the license file when the text is empty, and
    /// checks it in order. It verifies the signature, matches a listed MAC address to local
    /// hardware, finds the entry whose product attribute equals the edition, and then reads that
    /// entry's build date limit and expiry. Success sets Status and ValidUntil. Exceptions such as
    /// a missing attribute or malformed date part are printed and give MissingData.
    /// </summary>
    private LicenseStatus ReadLicense(string license, string label, ref string returnMessage)
    {
        InitializePaths();
        try
        {
            string edition = string.IsNullOrEmpty(label) ? ResourceStrings.AppSettingsFileName : label;
            DateTime check = DateTime.UtcNow;
            string licensePath = StringTable.hdl(6668) + AppInfo.LogFilePath + StringTable.hdl(6894);
            // A still-valid cached Licensed state returns at once without reading anything.
            if (Status == LicenseStatus.Licensed)
            {
                if (check < ValidUntil)
                    return LicenseStatus.Licensed;
            }
            string reference = license;
            if (string.IsNullOrEmpty(license))
            {
                if (File.Exists(licenseFilePath))
                {
                    // Fails when the license folder's creation time lies more than one minute
                    // ahead of the current UTC time; for example, a folder created at 12:00 UTC
                    // checked at 11:50 UTC fails.
                    if (Directory.GetCreationTime(licenseFolder).ToUniversalTime() > check.Add(new TimeSpan(0, 1, 0)))
                    {
                        returnMessage = returnMessage + StringTable.hdl(6801) + licensePath;
                        return LicenseStatus.Failed;
                    }
                    StreamReader reader = new StreamReader(licenseFilePath, System.Text.Encoding.UTF8);
                    reference = reader.ReadToEnd();
                    reader.Close();
                }
            }
            // No text and no file, or an empty file, gives MissingData.
            if (string.IsNullOrEmpty(reference))
            {
                returnMessage = returnMessage + licensePath;
                return LicenseStatus.MissingData;
            }
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            document.LoadXml(reference);

            if (!VerifySignature(document, ref returnMessage))
            {
                returnMessage = returnMessage + StringTable.hdl(6894) + licensePath;
                return LicenseStatus.InvalidSignature;
            }

            DateTime refDate = DateTime.UtcNow;
            // Each MAC address in the license is tried in turn, and the first one present on this
            // machine decides the result; if none matches, a message is printed and NoLicense
            // returned.
            System.Xml.XmlNodeList list = document.GetElementsByTagName(MacAddressElementName);
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    MacAddress = list[i].InnerText;
                    System.Xml.XmlNode search = list[i];

                    if (IsMacAddressPresent())
                    {
                        list = document.GetElementsByTagName(LicenseElementName);
                        if (list != null)
                        {
                            int ndx = list.Count;

                            for (int j = 0; j < list.Count; j++)
                            {
                                search = list[j];
                                int tolerance = 100;
                                // Product names compare case-insensitively; an entry lacking the
                                // product attribute makes .Value throw, which ends in MissingData.
                                if (string.Compare(search.Attributes[ProductAttributeName].Value, edition, true) == 0)
                                {
                                    // An optional date attribute must not be earlier than
                                    // Timestamp.BuildAt. exp starts five days ahead in local time,
                                    // so if parseSSIDate leaves it unchanged the test passes.
                                    System.Xml.XmlAttribute attrib = search.Attributes[StringTable.hdl(6842)];
                                    if (attrib != null)
                                    {
                                        DateTime exp = DateTime.Now.AddDays(5);
                                        valleBex.parseSSIDate(attrib.Value, ref exp);
                                        DateTime release = Timestamp.BuildAt;
                                        if (exp < release)
                                        {
                                            returnMessage = StringTable.hdl(7007) + exp.ToString(StringTable.hdl(6961)) + StringTable.hdl(7108);
                                            returnMessage = returnMessage + StringTable.hdl(7131);
                                            return LicenseStatus.Failed;
                                        }
                                    }

                                    string varValue = search.InnerText;
                                    // A fixed inner text means licensed with no expiry; the cache
                                    // is then kept for one day.
                                    if (string.Compare(varValue, StringTable.hdl(25720), true) == 0)
                                    {
                                        Status = LicenseStatus.Licensed;
                                        ValidUntil = check.AddDays(1.0);
                                        return LicenseStatus.Licensed;
                                    }
                                    // The text is split into entries, and each entry into parts:
                                    // part 1 is a date and an optional part 2 is a four-digit
                                    // time. Every path through the loop body returns, so only the
                                    // first entry is examined.
                                    string[] vals = varValue.Split(StringTable.hdl(26285).ToCharArray());
                                    int upper = vals.GetUpperBound(0);
                                    for (int i4 = 0; i4 <= upper; i4++)
                                    {
                                        string[] n = vals[i4].Split(StringTable.hdl(25061).ToCharArray());
                                        valleBex.parseSSIDate(n[1], ref refDate);
                                        TimeSpan ts = refDate - check;
                                        // TimeSpan.Days truncates toward zero. Expiry 36 hours
                                        // ahead gives 1 + 1 = 2. Expiry 30 hours past gives -1 + 1
                                        // = 0, which still passes. Only 48 or more hours past
                                        // reaches -1 and fails.
                                        int daysToExpire = ts.Days + 1;
                                        if (daysToExpire < 0)
                                        {
                                            returnMessage = returnMessage + ResourceStrings.AppSettingsFileName + StringTable.hdl(27985);
                                            if (tolerance < daysToExpire)
                                                ShowWarning = true;
                                            return LicenseStatus.Failed;
                                        }
                                        // With a time part, for example 1430 meaning 14:30 on the
                                        // expiry date, a check after that moment forces a recheck
                                        // and fails. Otherwise the cache runs until one minute
                                        // past it.
                                        if (n.GetUpperBound(0) > 1)
                                        {
                                            string nn = n[2];
                                            refDate = new DateTime(refDate.Year, refDate.Month, refDate.Day, int.Parse(nn.Substring(0, 2)), int.Parse(nn.Substring(2, 2)), 0);
                                            if (check > refDate)
                                            {
                                                ForceRecheck();
                                                return LicenseStatus.Failed;
                                            }
                                            ValidUntil = refDate.AddMinutes(1);
                                            Status = LicenseStatus.Licensed;
                                            return LicenseStatus.Licensed;
                                        }
                                        // Warns when fewer than 8 days remain; the text goes to
                                        // the command line only when the count equals tolerance,
                                        // otherwise to a message box.
                                        if (daysToExpire < 8 && tolerance >= daysToExpire)
                                        {
                                            string message = ResourceStrings.AppSettingsFileName + StringTable.hdl(27886) + daysToExpire.ToString();
                                            if (daysToExpire == tolerance)
                                                valleBex.printMessage(message);
                                            else
                                                System.Windows.Forms.MessageBox.Show(message, StringTable.hdl(27834), System.Windows.Forms.MessageBoxButtons.OK);

                                        }
                                        // Date-only licenses are cached for 25 minutes before the
                                        // next full read.
                                        ValidUntil = DateTime.UtcNow.AddMinutes(25);
                                        Status = LicenseStatus.Licensed;
                                        return LicenseStatus.Licensed;
                                    }
                                }
                            }
                            // The signature and MAC matched but no entry named the edition; label
                            // is appended even when it was empty and the edition came from
                            // settings.
                            returnMessage = returnMessage + label + StringTable.hdl(28231);
                            return LicenseStatus.NoLicense;
                        }
                    }
                }
                valleBex.printMessage(StringTable.hdl(28282) + AppInfo.LogFilePath + StringTable.hdl(28299));
                return LicenseStatus.NoLicense;
            }
        }
        catch (Exception e)
        {
            valleBex.printMessage(StringTable.hdl(28342));
            valleBex.printMessage(e.Message);
            valleBex.printMessage(e.StackTrace.ToString());
        }
        return LicenseStatus.MissingData;
    }
    /// <summary>
    /// Sets Status to Failed and expires the cache one minute in the past, so the next
    /// EvaluateLicense reads the license again.
    /// </summary>
    internal bool ForceRecheck()
    {
        Status = LicenseStatus.Failed;
        ValidUntil = DateTime.UtcNow.AddMinutes(-1.0);
        return true;
    }

    /// <summary>
    /// Lets the user pick a file, strips its leading lines and stores it as the license, or as the
    /// reference when it contains a particular element. It then evaluates the default edition. An
    /// existing license is moved to a backup name first, replacing an older backup. Returns true
    /// only when the imported file yields Licensed; parse or write errors copy the text to the
    /// clipboard and show an error.
    /// </summary>
    internal bool ImportLicenseFile()
    {
        InitializePaths();
        Rhino.UI.OpenFileDialog d = new Rhino.UI.OpenFileDialog();
        string filter = StringTable.hdl(28437);
        d.Filter = filter;  
        bool rc = d.ShowOpenDialog();
        if (!rc)
            return false;
        string newpath = StringTable.hdl(27130) + licenseFolder + StringTable.hdl(27251);

        // When the chosen file is the current license itself, it is first moved to a side name and
        // read from there, so the backup move below cannot take it away.
        if (string.Compare(d.FileName, licenseFilePath, true) == 0)
        {
            if (File.Exists(licenseFilePath + StringTable.hdl(27153)))
            {
                File.Delete(licenseFilePath + StringTable.hdl(27153));
            }
            File.Move(d.FileName, licenseFilePath + StringTable.hdl(27153));
            d.FileName = licenseFilePath + StringTable.hdl(27153);
        }
        if (!Directory.Exists(licenseFolder))
        {
            Directory.CreateDirectory(licenseFolder);
            if (!Directory.Exists(licenseFolder))
            {
                System.Windows.Forms.MessageBox.Show(newpath, StringTable.hdl(27165), System.Windows.Forms.MessageBoxButtons.OK);
                return false;
            }
        }
        if (File.Exists(licenseFilePath))
        {
            if (File.Exists(licenseFilePath + StringTable.hdl(27163)))
            {
                File.Delete(licenseFilePath + StringTable.hdl(27163));
            }

            File.Move(licenseFilePath, licenseFilePath + StringTable.hdl(27163));
            // If the license still exists after the move, the import stops instead of overwriting
            // it.
            if (File.Exists(licenseFilePath))
                return false;
        }

        StreamReader sr = new StreamReader(d.FileName, System.Text.Encoding.UTF8);
        string reference = sr.ReadToEnd();
        sr.Close();

        // The first two split pieces are always dropped, then leading pieces that are empty or
        // start with a marker; the rest are joined back. For example, pieces a, b, empty, and an
        // XML line leave only the XML line.
        string[] vals = reference.Split(StringTable.hdl(27169).ToCharArray());
        string text = StringTable.hdl(27171);

        int c = 2;
        int upper = vals.GetUpperBound(0) + 1;
        while (c < upper && (vals[c].Trim().StartsWith(StringTable.hdl(27391)) || vals[c] == ""))
        {
            c++;
        }
        for (; c < upper; c++)
        {
            if (vals[c] != "")
                text = text + vals[c] + StringTable.hdl(27169);
        }

        try
        {
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            document.LoadXml(text);

            string where = licenseFilePath;
            System.Xml.XmlNodeList list = document.GetElementsByTagName(StringTable.hdl(27567));
            if (list != null && list.Count > 0)
                where = referenceFilePath;

            System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(where, System.Text.Encoding.UTF8);
            writer.Formatting = System.Xml.Formatting.Indented;
            document.WriteTo(writer);
            writer.Flush();
            writer.Close();

            if (File.Exists(where))
            {
                // reference serves as the message buffer here, so any check message is appended to
                // the file text held in it.
                if (EvaluateLicense(true, ResourceStrings.AppSettingsFileName, ref reference) == LicenseStatus.Licensed)
                {
                    Rhino.UI.Dialogs.ShowMessage(StringTable.hdl(27579), StringTable.hdl(29803), Rhino.UI.ShowMessageButton.OK, Rhino.UI.ShowMessageIcon.Information);
                    return true;
                }
            }
        }
        catch (Exception)
        {
            if (!string.IsNullOrEmpty(reference))
            {
                System.Windows.Forms.Clipboard.SetText(reference);
                Rhino.UI.Dialogs.ShowMessage(StringTable.hdl(29699), StringTable.hdl(27165), Rhino.UI.ShowMessageButton.OK, Rhino.UI.ShowMessageIcon.Error);
            }
            return false;
        }
        // Reached when the written file yields no Licensed result.
        System.Windows.Forms.MessageBox.Show(StringTable.hdl(29949), StringTable.hdl(27165));
        return false;
    }

}
