/*
 * Installs and removes a component library and its IDE wizard files for IDE versions 8.0 and 9.0,
 * each chosen by a flag string equal to "1". AfterInstall checks activation through a late-bound
 * COM object and writes template text from it into each language's item-template folder and the
 * IDE root. It then registers both assemblies and runs devenv /setup. BeforeUninstall waits until
 * no running IDE instance is found, unregisters assemblies and helper COM keys, runs devenv
 * /setup, and deletes the same files and folders. Case-insensitive comparisons share one invariant
 * culture, and a null CurrentKey from the registry wrapper counts as an absent key.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Globalization;
using Microsoft.Win32;
using ObroVik.RegAddin;
using ObroVik.IE.Wizard;
using OBDELIXRegistry = ObroVik.RegAddin.ADXRegistry;

namespace PelteLor
{
    /// <summary>
    /// Every member is static, so the install and uninstall entry points can be called without an
    /// instance, and nothing carries over between calls except the static culture field.
    /// </summary>
    class InstallWorkflow
    {
        /// <summary>
        /// With PreserveSig set to false, a failing HRESULT from the native call surfaces as a .NET
        /// exception instead of a return code. AssemblyRegistration passes it the exported type
        /// library, the library file path and that file's folder as the help directory.
        /// </summary>
        [DllImport("oleaut32.dll", CharSet=CharSet.Unicode, PreserveSig=false)]
        static extern void RegisterTypeLib(System.Runtime.InteropServices.ComTypes.ITypeLib ptlib, 
            [MarshalAs(UnmanagedType.LPWStr)] string szFullPath, 
            [MarshalAs(UnmanagedType.LPWStr)] string szHelpDir); 

        /// <summary>
        /// The constructor does no work; all behaviour lives in the static methods.
        /// </summary>
        public InstallWorkflow()
        {

        }

        /// <summary>
        /// The invariant culture makes the case-insensitive comparisons give the same answer
        /// whatever the user's locale is. For example, "1" against "1" and "ie" against "IE"
        /// compare equal on every machine.
        /// </summary>
        private static CultureInfo wizardLocalization = CultureInfo.InvariantCulture;

        /// <summary>
        /// A relative path below the install root that points into the same Bin\Package\VS2005
        /// folder WizardRegistration loads the wizard assembly from, with a further subfolder and
        /// file name appended.
        /// </summary>
        private const string resSubDir = "Bin\\Package\\VS2005\\1033\\ObroVik.IEWizardUI.dll";

        /// <summary>
        /// Copies one embedded resource to disk. The manager looks up the base name given in
        /// resource inside MainClass's assembly, and the object stored under name must be a byte
        /// array.
        /// </summary>
        public static void ExtractResource(string resource, string name, string fileName)
        {
            FileStream fileStream = null;
            // The lookup uses the assembly that defines MainClass, so the resource base name must
            // match a resource embedded there rather than in the calling assembly.
            System.Resources.ResourceManager resManager = new System.Resources.ResourceManager(resource,typeof(MainClass).Assembly);
            // The cast throws InvalidCastException if the stored object is not a byte array; this
            // happens before any file is touched.
            byte[] data = (byte[])resManager.GetObject(name);
            try
            {
                // FileMode.Create truncates an existing file of that name, so a second extraction
                // replaces the first copy rather than appending to it.
                fileStream = new FileStream(fileName, FileMode.Create);
                fileStream.Write(data, 0, data.Length);
            }
            finally
            {
                // The finally block closes the stream even when the write throws, so a failed
                // write never leaves the output file locked.
                if (fileStream != null) fileStream.Close();
            }
        }
        
        /// <summary>
        /// Runs an executable with a hidden window and the given argument string, and blocks the
        /// caller until that process exits. The exit code is not read, so a failing child process
        /// is indistinguishable from a successful one here.
        /// </summary>
        public static void ProcessFile(string exeFile, string commandLine)
        {
            System.Diagnostics.Process process = null;
            try
            {
                // The process object is created inside the try block so that a failure in Start
                // still reaches the finally block and releases the handle.
                process = new System.Diagnostics.Process();
                process.StartInfo.FileName = exeFile;
                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                process.StartInfo.Arguments = commandLine;
                process.Start();
                process.WaitForExit();
            }
            finally
            {
                if (process != null)
                {
                    // Close frees the resources tied to the started process, and Dispose then
                    // releases the component itself. Both run only when construction succeeded.
                    process.Close();
                    process.Dispose();
                }
            }
        }

        /// <summary>
        /// Case-insensitive equality under the invariant culture. String.Compare orders a null
        /// before any string and treats two nulls as equal, so a null flag compared with "1" gives
        /// false instead of throwing.
        /// </summary>
        public static bool CompareOBDELIXStrings(string str1, string str2)
        {
            if (String.Compare(str1, str2, true, wizardLocalization) == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the zero-based position of str inside source, ignoring case, or -1 when it does
        /// not occur. For example, searching "Foo;Bar" for "bar" returns 4. DeleteVSDIR and
        /// EditVSDIR use a result of 0 or more to mean a line matches.
        /// </summary>
        public static int IndexOfOBDELIXString(string source, string str)
        {
            return wizardLocalization.CompareInfo.IndexOf(source, str, CompareOptions.IgnoreCase);
        }

        /// <summary>
        /// Removes the helper COM registrations from the classes root: three ProgID keys, three
        /// CLSID subtrees and one type library subtree. Each entry is first opened read-only to
        /// test for it, then deleted in a separate step. Exceptions are swallowed at every level,
        /// so uninstall goes on even when the keys are partly gone or access is denied.
        /// </summary>
        private static void UnregisterOBDELIXUtils()
        {
            try
            {
                // The flag carries the result out of the using block, so the read-only handle is
                // disposed before any deletion of the same key is tried.
                bool keyExists = false;
                using (OBDELIXRegistry utilsKey = OBDELIXRegistry.ClassesRoot.OpenKey(@"ADXIEUtils.DTTools", false))
                {
                    if (utilsKey.CurrentKey != null)
                    {
                        keyExists = true;
                    }
                }
                if (keyExists)
                {
                    try
                    {
                        // The ProgID keys sit directly under the classes root, so they are deleted
                        // through the standard Registry class rather than through the wrapper.
                        Registry.ClassesRoot.DeleteSubKeyTree(@"ADXIEUtils.DTTools");
                    }
                    catch {}
                }
                // The flag is reset before each probe so that a hit on an earlier key does not
                // trigger a deletion attempt for a later key that is absent.
                keyExists = false;
                using (OBDELIXRegistry utilsKey = OBDELIXRegistry.ClassesRoot.OpenKey(@"ADXIEUtils.TemplateGenerator", false))
                {
                    if (utilsKey.CurrentKey != null)
                        keyExists = true;
                }
                if (keyExists)
                {
                    try
                    {
                        Registry.ClassesRoot.DeleteSubKeyTree(@"ADXIEUtils.TemplateGenerator");
                    }
                    catch {}
                }
                keyExists = false;
                using (OBDELIXRegistry utilsKey = OBDELIXRegistry.ClassesRoot.OpenKey(@"ADXIEUtils.WizardGenerator", false))
                {
                    if (utilsKey.CurrentKey != null)
                        keyExists = true;
                }
                if (keyExists)
                {
                    try
                    {
                        Registry.ClassesRoot.DeleteSubKeyTree(@"ADXIEUtils.WizardGenerator");
                    }
                    catch {}
                }
                keyExists = false;
                using (OBDELIXRegistry utilsKey = OBDELIXRegistry.ClassesRoot.OpenKey(@"CLSID\{AD1D8F68-EC50-4C74-8EF9-A7A2B6BE441A}", false))
                {
                    if (utilsKey.CurrentKey != null)
                        keyExists = true;
                }
                if (keyExists)
                {
                    try
                    {
                        // CLSID entries are removed by opening the CLSID parent writable and
                        // deleting the braced child name from it. The read-only probe handle
                        // cannot be used for the deletion.
                        using (OBDELIXRegistry subKey = OBDELIXRegistry.ClassesRoot.OpenKey(@"CLSID", true))
                        {
                            if ((subKey != null) && (subKey.CurrentKey != null))
                            {
                                try
                                {
                                    // Each deletion has its own catch, so a failure on this
                                    // subtree does not skip the remaining keys. Only an exception
                                    // thrown during a probe reaches the outer catch and ends the
                                    // method early.
                                    subKey.CurrentKey.DeleteSubKeyTree(@"{AD1D8F68-EC50-4C74-8EF9-A7A2B6BE441A}");
                                }
                                catch {}
                            }
                        }
                    }
                    catch {}
                }
                keyExists = false;
                using (OBDELIXRegistry utilsKey = OBDELIXRegistry.ClassesRoot.OpenKey(@"CLSID\{8DC40398-FBDC-4205-94D6-94823BA2CA7B}", false))
                {
                    if (utilsKey.CurrentKey != null)
                        keyExists = true;
                }
                if (keyExists)
                {
                    try
                    {
                        using (OBDELIXRegistry subKey = OBDELIXRegistry.ClassesRoot.OpenKey(@"CLSID", true))
                        {
                            if ((subKey != null) && (subKey.CurrentKey != null))
                            {
                                try
                                {
                                    subKey.CurrentKey.DeleteSubKeyTree(@"{8DC40398-FBDC-4205-94D6-94823BA2CA7B}");
                                }
                                catch {}
                            }
                        }
                    }
                    catch {}
                }
                keyExists = false;
                using (OBDELIXRegistry utilsKey = OBDELIXRegistry.ClassesRoot.OpenKey(@"CLSID\{3DBFAE1F-CACE-4054-BBD5-F569C346B6B5}", false))
                {
                    if (utilsKey.CurrentKey != null)
                        keyExists = true;
                }
                if (keyExists)
                {
                    try
                    {
                        using (OBDELIXRegistry subKey = OBDELIXRegistry.ClassesRoot.OpenKey(@"CLSID", true))
                        {
                            if ((subKey != null) && (subKey.CurrentKey != null))
                            {
                                try
                                {
                                    subKey.CurrentKey.DeleteSubKeyTree(@"{3DBFAE1F-CACE-4054-BBD5-F569C346B6B5}");
                                }
                                catch {}
                            }
                        }
                    }
                    catch {}
                }
                keyExists = false;
                // The type library entry follows the same pattern as the CLSID entries, deleted
                // from the TypeLib parent opened for writing.
                using (OBDELIXRegistry utilsKey = OBDELIXRegistry.ClassesRoot.OpenKey(@"TypeLib\{01955AC8-065B-4582-9865-5AF8ABBC3563}", false))
                {
                    if (utilsKey.CurrentKey != null)
                        keyExists = true;
                }
                if (keyExists)
                {
                    try
                    {
                        using (OBDELIXRegistry subKey = OBDELIXRegistry.ClassesRoot.OpenKey(@"TypeLib", true))
                        {
                            if ((subKey != null) && (subKey.CurrentKey != null))
                            {
                                try
                                {
                                    subKey.CurrentKey.DeleteSubKeyTree(@"{01955AC8-065B-4582-9865-5AF8ABBC3563}");
                                }
                                catch {}
                            }
                        }
                    }
                    catch {}
                }
            }
            catch {}
        }

        /// <summary>
        /// Entry point for uninstall. installPath is the product root whose Bin folder holds the
        /// assemblies, and vstudio80 and vstudio90 select the IDE versions to clean. The order
        /// matters: it first waits for the IDE to be closed, then removes registrations, then runs
        /// devenv /setup, and only then deletes template files. A cancel in the first step throws
        /// before anything has been removed.
        /// </summary>
        public static void BeforeUninstall(string installPath, string vstudio80, string vstudio90)
        {
            //CHECK VISUAL STUDIO RUNNING
            string vsRootFolder = string.Empty;
            // Most paths below are built from this Bin folder, mirroring the layout that
            // AfterInstall and AssemblyRegistration use.
            string installBin = Path.Combine(installPath, "Bin");
            bool check = true;
            // The loop repeats until one pass finds no running IDE object. Retry in the dialog
            // leads to a fresh probe, and Cancel throws, so the method cannot get past this point
            // while an instance is still detected.
            do
            {
                // The flag is set to true at the start of each pass and cleared only when an
                // instance is found, so a single clean probe ends the loop.
                check = true;
                object dte = null;
                try
                {
                    // GetActiveObject throws when no object with that ProgID is registered as
                    // running, and the empty catch turns that into a null result.
                    dte = Marshal.GetActiveObject("VisualStudio.DTE.8.0");
                }
                catch {}
                if (dte == null)
                {
                    try
                    {
                        // The 9.0 ProgID is probed only when no 8.0 instance was found, because
                        // one running instance of either version is enough to block uninstall.
                        dte = Marshal.GetActiveObject("VisualStudio.DTE.9.0");
                    }
                    catch {}
                }
                if (dte != null)
                {
                    check = false;
                    // The reference taken by the probe is released before the dialog is shown, so
                    // this process does not keep a handle on the running IDE while the user is
                    // asked to close it.
                    Marshal.ReleaseComObject(dte);
                    if (MessageBox.Show("You have Visual Studio .NET running at the moment. Please close the application.",
                        "ObroVik for Internet Explorer", MessageBoxButtons.RetryCancel,
                        MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                    {
                        // This exception propagates to the caller and aborts the uninstall before
                        // any file or registration has been touched.
                        throw new ApplicationException("The uninstallation process has been canceled.");
                    }
                }
            }
            while (!check);

            //UNINSTALL LIBRARY ASSEMBLY
            try
            {
                // Assembly and wizard removal are each wrapped in an empty catch, so a missing or
                // already removed file does not stop the remaining cleanup steps.
                OBDELIXUninstaller.AssemblyUninstall(Path.Combine(installBin, "ObroVik.IE.dll"));
            }
            catch {}

            //UNINSTALL WIZARD ONLY
            try
            {
                // The wizard assembly is taken from the Package\VS2005 subfolder of Bin, the same
                // place WizardRegistration loaded it from during install.
                OBDELIXUninstaller.WizardUninstall(Path.Combine(installBin, "Package\\VS2005\\ObroVik.IEWizard.dll"));
            }
            catch {}

            //UNREGISTER ADXUTILS
            UnregisterOBDELIXUtils();
            
            //UNINSTALL FROM VSTUDIO 2005
            if (CompareOBDELIXStrings(vstudio80, "1"))
            {
                // CheckInstalledVSVersion fills vsRootFolder through the ref parameter. The same
                // variable is reused for 9.0 below, but the path is only used there after that
                // call has returned true with a fresh non-empty value.
                if (CheckInstalledVSVersion("8.0", ref vsRootFolder))
                {
                    if (vsRootFolder != String.Empty)
                    {
                        // devenv.exe is looked for directly in the registered InstallDir folder,
                        // and the step is skipped quietly when the file is not there.
                        string vsPath = Path.Combine(vsRootFolder, "devenv.exe");
                        if (File.Exists(vsPath))
                        {
                            try
                            {
                                // The IDE runs hidden with /setup, and the method waits for it to
                                // exit, so the template deletions below start only after that run
                                // has finished. Any exception from launching it is ignored.
                                System.Diagnostics.Process process = new System.Diagnostics.Process();
                                process.StartInfo.FileName = vsPath;
                                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                                process.StartInfo.Arguments = "/setup";
                                process.Start();
                                process.WaitForExit();
                                process.Close();
                            }
                            catch {}
                        }
                    }
                }
            }
            //UNINSTALL FROM VSTUDIO 2008
            if (CompareOBDELIXStrings(vstudio90, "1"))
            {
                // Same /setup step for the 9.0 installation, run only when its flag is "1" and its
                // InstallDir resolves to an existing devenv.exe.
                if (CheckInstalledVSVersion("9.0", ref vsRootFolder))
                {
                    if (vsRootFolder != String.Empty)
                    {
                        string vsPath = Path.Combine(vsRootFolder, "devenv.exe");
                        if (File.Exists(vsPath))
                        {
                            try
                            {
                                System.Diagnostics.Process process = new System.Diagnostics.Process();
                                process.StartInfo.FileName = vsPath;
                                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                                process.StartInfo.Arguments = "/setup";
                                process.Start();
                                process.WaitForExit();
                                process.Close();
                            }
                            catch {}
                        }
                    }
                }
            }

            //REMOVE THE FILE
            if (Directory.Exists(installBin))
            {
                DeleteFile(Path.Combine(installBin, "ObroVik.IE.dll"));
            }

            //REMOVE TEMPLATES
            string vsVersions = string.Empty;
            // The selected versions are joined into a semicolon list and split again below. For
            // example, both flags "1" give "8.0;9.0", and only vstudio90 "1" gives "9.0". An empty
            // list skips template cleanup entirely.
            if (CompareOBDELIXStrings(vstudio80, "1"))
            {
                vsVersions = "8.0";
            }
            if (CompareOBDELIXStrings(vstudio90, "1"))
            {
                if (vsVersions != String.Empty)
                    vsVersions += ";";
                vsVersions += "9.0";
            }

            if (vsVersions != String.Empty)
            {
                string[] versionsArray = vsVersions.Split(';');
                for (int i = 0; i < versionsArray.Length; i++)
                {
                    string vsRoot = "";
                    string vsVersion = versionsArray[i];
                    // A version whose registry key or InstallDir value is missing or empty is
                    // skipped, even if its flag was "1".
                    if (!CheckInstalledVSVersion(vsVersion, ref vsRoot))
                        continue;
                    // Each getter reads the ItemTemplatesDir value of one language's project key
                    // for this version and returns an empty string when the key is absent. The
                    // checks below skip any language that is not registered.
                    string VCSharpItemsTemplatesPath = GetVCSharpItemsTemplatesPath(vsVersion);
                    string VBItemsTemplatesPath = GetVBItemsTemplatesPath(vsVersion);
                    string VCItemsTemplatesPath = GetVCItemsTemplatesPath(vsVersion);
                    string VJSharpItemsTemplatesPath = GetVJSharpItemsTemplatesPath(vsVersion);
                    string ChromeItemsTemplatesPath = GetChromeItemsTemplatesPath(vsVersion);
                    
                    //CHECK FOR C#
                    if (VCSharpItemsTemplatesPath != String.Empty)
                    {
                        // The names removed here match exactly what AfterInstall renders for this
                        // language, including the language-specific .vsdir name, so a change to a
                        // file name in one method must be repeated in the other.
                        DeleteFile(Path.Combine(VCSharpItemsTemplatesPath, "ADXIEModuleWiz.vsz"));
                        DeleteFile(Path.Combine(VCSharpItemsTemplatesPath, "ADXIEToolBandWiz.vsz"));
                        DeleteFile(Path.Combine(VCSharpItemsTemplatesPath, "ADXIEBarWiz.vsz"));
                        DeleteFile(Path.Combine(VCSharpItemsTemplatesPath, "CSharpADXIEItems.vsdir"));
                        DeleteFile(Path.Combine(VCSharpItemsTemplatesPath, "ObroVikItems\\ObroVikIEItems.vsdir"));
                        DeleteFile(Path.Combine(VCSharpItemsTemplatesPath, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"));
                        
                        // The IE folder goes first. Once its .vsdir file is deleted, it must be
                        // gone before ObroVikItems is tested for emptiness.
                        DeleteDirectory(Path.Combine(VCSharpItemsTemplatesPath, "ObroVikItems\\IE"), false);
                        DeleteDirectory(Path.Combine(VCSharpItemsTemplatesPath, "ObroVikItems"), false);
                    }
                    //CHECK FOR VB.NET
                    if (VBItemsTemplatesPath != String.Empty)
                    {
                        // The same cleanup for the VB item-template folder. Only the top-level
                        // .vsdir name differs from the C# block.
                        DeleteFile(Path.Combine(VBItemsTemplatesPath, "ADXIEModuleWiz.vsz"));
                        DeleteFile(Path.Combine(VBItemsTemplatesPath, "ADXIEToolBandWiz.vsz"));
                        DeleteFile(Path.Combine(VBItemsTemplatesPath, "ADXIEBarWiz.vsz"));
                        DeleteFile(Path.Combine(VBItemsTemplatesPath, "VBProjectADXIEItems.vsdir"));
                        DeleteFile(Path.Combine(VBItemsTemplatesPath, "ObroVikItems\\ObroVikIEItems.vsdir"));
                        DeleteFile(Path.Combine(VBItemsTemplatesPath, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"));

                        DeleteDirectory(Path.Combine(VBItemsTemplatesPath, "ObroVikItems\\IE"), false);
                        DeleteDirectory(Path.Combine(VBItemsTemplatesPath, "ObroVikItems"), false);
                    }
                    //CHECK FOR C++
                    if (VCItemsTemplatesPath != String.Empty)
                    {
                        // The same cleanup for the C++ item-template folder, using its own
                        // top-level .vsdir name.
                        DeleteFile(Path.Combine(VCItemsTemplatesPath, "ADXIEModuleWiz.vsz"));
                        DeleteFile(Path.Combine(VCItemsTemplatesPath, "ADXIEToolBandWiz.vsz"));
                        DeleteFile(Path.Combine(VCItemsTemplatesPath, "ADXIEBarWiz.vsz"));
                        DeleteFile(Path.Combine(VCItemsTemplatesPath, "VCProjectADXIEItems.vsdir"));
                        DeleteFile(Path.Combine(VCItemsTemplatesPath, "ObroVikItems\\ObroVikIEItems.vsdir"));
                        DeleteFile(Path.Combine(VCItemsTemplatesPath, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"));

                        DeleteDirectory(Path.Combine(VCItemsTemplatesPath, "ObroVikItems\\IE"), false);
                        DeleteDirectory(Path.Combine(VCItemsTemplatesPath, "ObroVikItems"), false);
                    }
                    //CHECK FOR Visual J#
                    if (VJSharpItemsTemplatesPath != String.Empty)
                    {
                        // The same cleanup for the J# item-template folder, using its own
                        // top-level .vsdir name.
                        DeleteFile(Path.Combine(VJSharpItemsTemplatesPath, "ADXIEModuleWiz.vsz"));
                        DeleteFile(Path.Combine(VJSharpItemsTemplatesPath, "ADXIEToolBandWiz.vsz"));
                        DeleteFile(Path.Combine(VJSharpItemsTemplatesPath, "ADXIEBarWiz.vsz"));
                        DeleteFile(Path.Combine(VJSharpItemsTemplatesPath, "VJProjectADXIEItems.vsdir"));
                        DeleteFile(Path.Combine(VJSharpItemsTemplatesPath, "ObroVikItems\\ObroVikIEItems.vsdir"));
                        DeleteFile(Path.Combine(VJSharpItemsTemplatesPath, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"));

                        DeleteDirectory(Path.Combine(VJSharpItemsTemplatesPath, "ObroVikItems\\IE"), false);
                        DeleteDirectory(Path.Combine(VJSharpItemsTemplatesPath, "ObroVikItems"), false);
                    }
                    //CHECK FOR Chrome
                    if (ChromeItemsTemplatesPath != String.Empty)
                    {
                        // The same cleanup for the folder returned by the Chrome getter, whose
                        // top-level .vsdir has no language prefix.
                        DeleteFile(Path.Combine(ChromeItemsTemplatesPath, "ADXIEModuleWiz.vsz"));
                        DeleteFile(Path.Combine(ChromeItemsTemplatesPath, "ADXIEToolBandWiz.vsz"));
                        DeleteFile(Path.Combine(ChromeItemsTemplatesPath, "ADXIEBarWiz.vsz"));
                        DeleteFile(Path.Combine(ChromeItemsTemplatesPath, "ADXIEItems.vsdir"));
                        DeleteFile(Path.Combine(ChromeItemsTemplatesPath, "ObroVikItems\\ObroVikIEItems.vsdir"));
                        DeleteFile(Path.Combine(ChromeItemsTemplatesPath, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"));

                        DeleteDirectory(Path.Combine(ChromeItemsTemplatesPath, "ObroVikItems\\IE"), false);
                        DeleteDirectory(Path.Combine(ChromeItemsTemplatesPath, "ObroVikItems"), false);
                    }
                    //CHECK FOR project templates
                    if (vsRoot != String.Empty)
                    {
                        // The project templates folder is taken as Extensibility Projects under
                        // the IDE root, falling back to SolutionTemplates. AfterInstall uses the
                        // identical rule, so both methods resolve to the same folder on a given
                        // machine.
                        string path = Path.Combine(vsRoot, "Extensibility Projects");
                        if (!Directory.Exists(path))
                            path = Path.Combine(vsRoot, @"SolutionTemplates");
                        if (Directory.Exists(path))
                        {
                            DeleteFile(Path.Combine(path, "ADXIEModuleWiz.vsz"));
                            DeleteFile(Path.Combine(path, "ADXIEProjects.vsdir"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for install, with the same arguments as BeforeUninstall. It throws and
        /// writes nothing if the activation check fails. Otherwise it renders template files for
        /// each selected and installed IDE version, registers the library and wizard assemblies,
        /// and then runs devenv /setup for the selected versions.
        /// </summary>
        public static void AfterInstall(string installPath, string vstudio80, string vstudio90)
        {
            string installBin = Path.Combine(installPath, "Bin");
            Object obdelixFMObj = null;
            // Passing true makes GetTypeFromProgID throw when the ProgID is not registered, so a
            // missing helper component stops install here, before anything is written.
            Type obdelixFMType = Type.GetTypeFromProgID("ADXIEUtils.WizardGenerator", true);
            obdelixFMObj = Activator.CreateInstance(obdelixFMType);
            // IsRegistered is called late-bound and its result converted to an integer. Only the
            // value 2 lets install proceed; any other value shows the stop dialog and throws.
            if (Convert.ToInt32(obdelixFMObj.GetType().InvokeMember("IsRegistered", BindingFlags.InvokeMethod, null, obdelixFMObj, null)) != 2)
            {
                MessageBox.Show("ObroVik library is not activated!", "ObroVik for Internet Explorer",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
                throw new Exception("ObroVik library is not activated!");
            }

            //CREATE TEMPLATES
            string vsVersions = string.Empty;
            // This builds the same semicolon list as in BeforeUninstall. For example, flags "1"
            // and "0" give "8.0", and the loop below then runs once.
            if (CompareOBDELIXStrings(vstudio80, "1"))
            {
                if (vsVersions != String.Empty)
                    vsVersions += ";";
                vsVersions += "8.0";
            }
            if (CompareOBDELIXStrings(vstudio90, "1"))
            {
                if (vsVersions != String.Empty)
                    vsVersions += ";";
                vsVersions += "9.0";
            }

            if (vsVersions != String.Empty)
            {
                string[] versionsArray = vsVersions.Split(';');
                for (int i = 0; i < versionsArray.Length; i++)
                {
                    string vsRoot = "";
                    string vsVersion = versionsArray[i];
                    if (!CheckInstalledVSVersion(vsVersion, ref vsRoot))
                        continue;
                    string VCSharpItemsTemplatesPath = GetVCSharpItemsTemplatesPath(vsVersion);
                    string VBItemsTemplatesPath = GetVBItemsTemplatesPath(vsVersion);
                    string VCItemsTemplatesPath = GetVCItemsTemplatesPath(vsVersion);
                    string VJSharpItemsTemplatesPath = GetVJSharpItemsTemplatesPath(vsVersion);
                    string ChromeItemsTemplatesPath = GetChromeItemsTemplatesPath(vsVersion);
                    // The GUID used for %RESOURCES% is derived from the package GUID by adding one
                    // to its last byte. Guid.ToByteArray keeps the last eight bytes in string
                    // order, so byte 15 is the final two hex digits: a GUID ending in 3A becomes
                    // one ending in 3B. In the default unchecked context, FF wraps to 00.
                    byte[] packageGuidBytes = GuidList.guidOBDELIXPackagePkg.ToByteArray();
                    packageGuidBytes[15]++;
                    Guid packageGuid = new Guid(packageGuidBytes);
                    //CHECK FOR C#
                    if (VCSharpItemsTemplatesPath != String.Empty)
                    {
                        // GetItemData is called late-bound with an item kind and 0. Its result
                        // becomes a string, and an empty string means no file of that kind is
                        // written.
                        string module = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.ModuleWizard, 0 }));
                        if (module != "")
                            RenderFile(module, Path.Combine(VCSharpItemsTemplatesPath, "ADXIEModuleWiz.vsz"), new string[] { }, new string[] { });
                        string band = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.ToolBandWizard, 0 }));
                        if (band != "")
                            RenderFile(band, Path.Combine(VCSharpItemsTemplatesPath, "ADXIEToolBandWiz.vsz"), new string[] { }, new string[] { });
                        string rootBar = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.BarWizard, 0 }));
                        if (rootBar != "")
                            RenderFile(rootBar, Path.Combine(VCSharpItemsTemplatesPath, "ADXIEBarWiz.vsz"), new string[] { }, new string[] { });
                        string vsdir = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.LanguageItems, 0 }));
                        if (vsdir != "")
                        {
                            // %SAFE_EXT% is replaced with the language's file extension before
                            // rendering, so the same source text serves every language. Here it
                            // becomes "cs".
                            vsdir = vsdir.Replace("%SAFE_EXT%", "cs");
                            // The derived GUID is formatted with braces ("B" format) and passed
                            // through Globals.ToUpperADXString before it replaces %RESOURCES%.
                            // Every .vsdir file in this iteration gets the same value.
                            RenderFile(vsdir, Path.Combine(VCSharpItemsTemplatesPath, "CSharpADXIEItems.vsdir"), 
                                new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                        }
                        string vsdirNet = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.CommonItems, 0 }));
                        if (vsdirNet != "")
                        {
                            vsdirNet = vsdirNet.Replace("%SAFE_EXT%", "cs");
                            // The target lies in an ObroVikItems subfolder. RenderFile creates
                            // that folder when needed, so a fresh template tree needs no
                            // preparation.
                            RenderFile(vsdirNet, Path.Combine(VCSharpItemsTemplatesPath, "ObroVikItems\\ObroVikIEItems.vsdir"), 
                                new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                        }
                        string vsdirIE = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.IEItems, 0 }));
                        if (vsdirIE != "")
                        {
                            vsdirIE = vsdirIE.Replace("%SAFE_EXT%", "cs");
                            // The IE .vsdir goes one level deeper, into ObroVikItems\IE, which is
                            // why BeforeUninstall removes the IE folder before its parent.
                            RenderFile(vsdirIE, Path.Combine(VCSharpItemsTemplatesPath, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"), 
                                new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                        }
                    }
                    //CHECK FOR VB.NET
                    if (VBItemsTemplatesPath != String.Empty)
                    {
                        // The VB block asks the COM object for the same six item kinds as the C#
                        // block. Only the target folder, the top-level .vsdir name and the
                        // extension substituted for %SAFE_EXT% differ.
                        string module = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.ModuleWizard, 0 }));
                        if (module != "")
                            RenderFile(module, Path.Combine(VBItemsTemplatesPath, "ADXIEModuleWiz.vsz"), new string[] { }, new string[] { });
                        string band = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.ToolBandWizard, 0 }));
                        if (band != "")
                            RenderFile(band, Path.Combine(VBItemsTemplatesPath, "ADXIEToolBandWiz.vsz"), new string[] { }, new string[] { });
                        string rootBar = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.BarWizard, 0 }));
                        if (rootBar != "")
                            RenderFile(rootBar, Path.Combine(VBItemsTemplatesPath, "ADXIEBarWiz.vsz"), new string[] { }, new string[] { });
                        string vsdir = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.LanguageItems, 0 }));
                        if (vsdir != "")
                        {
                            // For VB the extension placeholder becomes "vb".
                            vsdir = vsdir.Replace("%SAFE_EXT%", "vb");
                            RenderFile(vsdir, Path.Combine(VBItemsTemplatesPath, "VBProjectADXIEItems.vsdir"), 
                                new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                        }
                        string vsdirNet = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.CommonItems, 0 }));
                        if (vsdirNet != "")
                        {
                            vsdirNet = vsdirNet.Replace("%SAFE_EXT%", "vb");
                            RenderFile(vsdirNet, Path.Combine(VBItemsTemplatesPath, "ObroVikItems\\ObroVikIEItems.vsdir"), 
                                new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                        }
                        string vsdirIE = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.IEItems, 0 }));
                        if (vsdirIE != "")
                        {
                            vsdirIE = vsdirIE.Replace("%SAFE_EXT%", "vb");
                            RenderFile(vsdirIE, Path.Combine(VBItemsTemplatesPath, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"), 
                                new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                        }
                    }
                    //CHECK FOR C++
                    if (VCItemsTemplatesPath != String.Empty)
                    {
                        // The C++ block repeats the same six requests with its own folder and
                        // top-level .vsdir name.
                        string module = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.ModuleWizard, 0 }));
                        if (module != "")
                            RenderFile(module, Path.Combine(VCItemsTemplatesPath, "ADXIEModuleWiz.vsz"), new string[] { }, new string[] { });
                        string band = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.ToolBandWizard, 0 }));
                        if (band != "")
                            RenderFile(band, Path.Combine(VCItemsTemplatesPath, "ADXIEToolBandWiz.vsz"), new string[] { }, new string[] { });
                        string rootBar = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.BarWizard, 0 }));
                        if (rootBar != "")
                            RenderFile(rootBar, Path.Combine(VCItemsTemplatesPath, "ADXIEBarWiz.vsz"), new string[] { }, new string[] { });
                        string vsdir = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.LanguageItems, 0 }));
                        if (vsdir != "")
                        {
                            // For C++ the extension placeholder becomes "cpp".
                            vsdir = vsdir.Replace("%SAFE_EXT%", "cpp");
                            RenderFile(vsdir, Path.Combine(VCItemsTemplatesPath, "VCProjectADXIEItems.vsdir"), 
                                new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                        }
                        string vsdirNet = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.CommonItems, 0 }));
                        if (vsdirNet != "")
                        {
                            vsdirNet = vsdirNet.Replace("%SAFE_EXT%", "cpp");
                            RenderFile(vsdirNet, Path.Combine(VCItemsTemplatesPath, "ObroVikItems\\ObroVikIEItems.vsdir"), 
                                new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                        }
                        string vsdirIE = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.IEItems, 0 }));
                        if (vsdirIE != "")
                        {
                            vsdirIE = vsdirIE.Replace("%SAFE_EXT%", "cpp");
                            RenderFile(vsdirIE, Path.Combine(VCItemsTemplatesPath, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"), 
                                new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                        }
                    }
                    //CHECK FOR Visual J#
                    if (VJSharpItemsTemplatesPath != String.Empty)
                    {
                        // The J# block repeats the same six requests with its own folder and
                        // top-level .vsdir name.
                        string module = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.ModuleWizard, 0 }));
                        if (module != "")
                            RenderFile(module, Path.Combine(VJSharpItemsTemplatesPath, "ADXIEModuleWiz.vsz"), new string[] { }, new string[] { });
                        string band = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.ToolBandWizard, 0 }));
                        if (band != "")
                            RenderFile(band, Path.Combine(VJSharpItemsTemplatesPath, "ADXIEToolBandWiz.vsz"), new string[] { }, new string[] { });
                        string rootBar = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.BarWizard, 0 }));
                        if (rootBar != "")
                            RenderFile(rootBar, Path.Combine(VJSharpItemsTemplatesPath, "ADXIEBarWiz.vsz"), new string[] { }, new string[] { });
                        string vsdir = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.LanguageItems, 0 }));
                        if (vsdir != "")
                        {
                            // For J# the extension placeholder becomes "jsl".
                            vsdir = vsdir.Replace("%SAFE_EXT%", "jsl");
                            RenderFile(vsdir, Path.Combine(VJSharpItemsTemplatesPath, "VJProjectADXIEItems.vsdir"), 
                                new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                        }
                        string vsdirNet = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.CommonItems, 0 }));
                        if (vsdirNet != "")
                        {
                            vsdirNet = vsdirNet.Replace("%SAFE_EXT%", "jsl");
                            RenderFile(vsdirNet, Path.Combine(VJSharpItemsTemplatesPath, "ObroVikItems\\ObroVikIEItems.vsdir"), 
                                new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                        }
                        string vsdirIE = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.IEItems, 0 }));
                        if (vsdirIE != "")
                        {
                            vsdirIE = vsdirIE.Replace("%SAFE_EXT%", "jsl");
                            RenderFile(vsdirIE, Path.Combine(VJSharpItemsTemplatesPath, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"), 
                                new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                        }
                    }
                    //CHECK FOR Chrome
                    if (ChromeItemsTemplatesPath != String.Empty)
                    {
                        // The Chrome block repeats the same six requests with its own folder and a
                        // .vsdir name that has no language prefix.
                        string module = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.ModuleWizard, 0 }));
                        if (module != "")
                            RenderFile(module, Path.Combine(ChromeItemsTemplatesPath, "ADXIEModuleWiz.vsz"), new string[] { }, new string[] { });
                        string band = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.ToolBandWizard, 0 }));
                        if (band != "")
                            RenderFile(band, Path.Combine(ChromeItemsTemplatesPath, "ADXIEToolBandWiz.vsz"), new string[] { }, new string[] { });
                        string rootBar = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.BarWizard, 0 }));
                        if (rootBar != "")
                            RenderFile(rootBar, Path.Combine(ChromeItemsTemplatesPath, "ADXIEBarWiz.vsz"), new string[] { }, new string[] { });
                        string vsdir = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.LanguageItems, 0 }));
                        if (vsdir != "")
                        {
                            // For this block the extension placeholder becomes "pas".
                            vsdir = vsdir.Replace("%SAFE_EXT%", "pas");
                            RenderFile(vsdir, Path.Combine(ChromeItemsTemplatesPath, "ADXIEItems.vsdir"), 
                                new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                        }
                        string vsdirNet = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.CommonItems, 0 }));
                        if (vsdirNet != "")
                        {
                            vsdirNet = vsdirNet.Replace("%SAFE_EXT%", "pas");
                            RenderFile(vsdirNet, Path.Combine(ChromeItemsTemplatesPath, "ObroVikItems\\ObroVikIEItems.vsdir"), 
                                new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                        }
                        string vsdirIE = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetItemData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)WizardItemKind.IEItems, 0 }));
                        if (vsdirIE != "")
                        {
                            vsdirIE = vsdirIE.Replace("%SAFE_EXT%", "pas");
                            RenderFile(vsdirIE, Path.Combine(ChromeItemsTemplatesPath, "ObroVikItems\\IE\\ObroVikIEItems.vsdir"), 
                                new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                        }
                    }

                    //CHECK FOR project templates
                    if (vsRoot != String.Empty)
                    {
                        // This uses the same folder rule as uninstall: Extensibility Projects if
                        // it exists, otherwise SolutionTemplates. If neither exists, no project
                        // templates are written.
                        string path = Path.Combine(vsRoot, "Extensibility Projects");
                        if (!Directory.Exists(path))
                            path = Path.Combine(vsRoot, @"SolutionTemplates");
                        if (Directory.Exists(path))
                        {
                            // Project data comes from GetProjectData rather than GetItemData. The
                            // module template gets %INSTALLPATH% replaced by the Bin folder, so an
                            // installPath of X writes the path X\Bin into the .vsz file.
                            string module = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetProjectData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)ADXIEProjectTypes.ModuleTemplate, 0 }));
                            if (module != "")
                                RenderFile(module, Path.Combine(path, "ADXIEModuleWiz.vsz"), new string[] { "%INSTALLPATH%" }, new string[] { installBin });
                            string vsdir = Convert.ToString(obdelixFMObj.GetType().InvokeMember("GetProjectData", BindingFlags.InvokeMethod, null, obdelixFMObj, new Object[] { (int)ADXIEProjectTypes.VSDir, 0 }));
                            if (vsdir != "")
                            {
                                // The projects .vsdir receives the same braced, uppercased derived
                                // GUID as the item .vsdir files.
                                RenderFile(vsdir, Path.Combine(path, "ADXIEProjects.vsdir"), 
                                    new string[] { "%RESOURCES%" }, new string[] { (Globals.ToUpperADXString(packageGuid.ToString("B"))) });
                            }
                        }
                    }
                }
            }

            // The COM object is released once all template text has been fetched, before assembly
            // registration starts.
            if (obdelixFMObj != null)
                Marshal.ReleaseComObject(obdelixFMObj);

            //REGASM LIBRARY & WIZARD
            AssemblyRegistration(installPath, "ObroVik.IE");
            // The wizard is registered after the library. Any exception from either registration
            // is not caught here and ends AfterInstall before the /setup step.
            WizardRegistration(installPath, "ObroVik.IEWizard");

            //UPDATE CONFIG 2005/2008 DEVENV
            if (CompareOBDELIXStrings(vstudio80, "1"))
            {
                try
                {
                    // The InstallDir value is read directly here instead of through
                    // CheckInstalledVSVersion; registry key names are case-insensitive, so this
                    // SOFTWARE path opens the same key. The outer catch ignores registry failures
                    // so install can finish.
                    using (OBDELIXRegistry vs80Key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\VisualStudio\8.0", false))
                    {
                        if (vs80Key.CurrentKey != null)
                        {
                            string vsRootPath = (string)vs80Key.CurrentKey.GetValue("InstallDir", string.Empty);
                            if (vsRootPath != string.Empty)
                            {
                                string vsPath = Path.Combine(vsRootPath, "devenv.exe");
                                if (File.Exists(vsPath))
                                {
                                    try
                                    {
                                        // devenv runs hidden with /setup after the templates are
                                        // written and the assemblies registered, and the method
                                        // waits for it to exit. Launch errors are ignored.
                                        System.Diagnostics.Process process = new System.Diagnostics.Process();
                                        process.StartInfo.FileName = vsPath;
                                        process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                                        process.StartInfo.Arguments = "/setup";
                                        process.Start();
                                        process.WaitForExit();
                                        process.Close();
                                    }
                                    catch {}
                                }
                            }
                        }
                    }
                }
                catch {}
            }
            if (CompareOBDELIXStrings(vstudio90, "1"))
            {
                try
                {
                    // The same /setup step for the 9.0 installation, reading that version's
                    // InstallDir value directly.
                    using (OBDELIXRegistry vs90Key = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Microsoft\VisualStudio\9.0", false))
                    {
                        if (vs90Key.CurrentKey != null)
                        {
                            string vsRootPath = (string)vs90Key.CurrentKey.GetValue("InstallDir", string.Empty);
                            if (vsRootPath != string.Empty)
                            {
                                string vsPath = Path.Combine(vsRootPath, "devenv.exe");
                                if (File.Exists(vsPath))
                                {
                                    try
                                    {
                                        System.Diagnostics.Process process = new System.Diagnostics.Process();
                                        process.StartInfo.FileName = vsPath;
                                        process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                                        process.StartInfo.Arguments = "/setup";
                                        process.Start();
                                        process.WaitForExit();
                                        process.Close();
                                    }
                                    catch {}
                                }
                            }
                        }
                    }
                }
                catch {}
            }
        }
        
        /// <summary>
        /// Deletes a file if it exists and ignores any failure, such as a locked or read-only file,
        /// so a caller's chain of deletions always runs to the end. A null or empty name makes
        /// File.Exists return false, and nothing happens.
        /// </summary>
        public static void DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch {}
            }
        }

        /// <summary>
        /// Removes a folder. With force set, the whole tree goes; otherwise the folder is removed
        /// only when it has no files. Every exception is swallowed, so a folder that cannot be
        /// removed simply stays.
        /// </summary>
        public static void DeleteDirectory(string dirPath, bool force)
        {
            if (Directory.Exists(dirPath))
            {
                try
                {
                    // force = true deletes recursively, files and subfolders included. The
                    // uninstall path always passes false.
                    if (force)
                        Directory.Delete(dirPath, true);
                    else
                    {
                        // Without force, the folder is removed only when it is empty; a
                        // subfolder left in it makes the delete fail. The caller therefore
                        // removes the inner IE folder before its ObroVikItems parent.
                        if (Directory.GetFiles(dirPath).Length == 0)
                            Directory.Delete(dirPath, false);
                    }
                }
                catch {}
            }
        }

        /// <summary>
        /// Rewrites a text file without the lines that contain any of the criteria
        /// (case-insensitive) and without blank lines. The output goes to a temp file first and is
        /// then copied over the original. For example, lines "Foo A", "" and "Bar" with criteria
        /// {"a"} leave just "Bar". If every line is dropped, nothing is written and the original
        /// stays as it was.
        /// </summary>
        private static void DeleteVSDIR(string vsFile, string[] criteria)
        {
            FileStream vsdirFileS = null;
            FileStream vsdirTempFileS = null;
            StreamReader vsdirFileSr = null;
            StreamWriter vsdirTempFileSW = null;

            if (File.Exists(vsFile))
            {
                vsdirFileS = new FileStream(vsFile, FileMode.Open, FileAccess.Read);
                string tempFileName = Path.GetFileName(vsFile);
                // The temp file sits beside the original with "tmp" prefixed to its name, so
                // ...\X.vsdir becomes ...\tmpX.vsdir, in the same folder and on the same volume.
                tempFileName = Path.GetDirectoryName(vsFile) + "\\tmp" + tempFileName;
                vsdirTempFileS = new FileStream(tempFileName, FileMode.Create, FileAccess.Write);
                if (vsdirFileS != null && vsdirTempFileS != null)
                {
                    string readString = "";
                    string dirstring = "";
                    bool success = false;
                    vsdirFileSr = new StreamReader(vsdirFileS); 
                    vsdirTempFileSW = new StreamWriter(vsdirTempFileS);

                    if ((vsdirFileSr != null) && (vsdirTempFileSW != null))
                    {
                        // Reading starts from the beginning of the stream. Peek returns -1 at end
                        // of input, which ends the loop.
                        vsdirFileSr.BaseStream.Seek(0, SeekOrigin.Begin);
                        while (vsdirFileSr.Peek() > -1)
                        {
                            dirstring = vsdirFileSr.ReadLine();
                            
                            bool foundString = false;
                            for (int i = 0; i < criteria.Length; i++)
                            {
                                if (IndexOfOBDELIXString(dirstring, criteria[i]) >= 0)
                                {
                                    foundString = true;
                                    break;
                                }
                            }

                            // A newline is appended only while more input follows. The result
                            // therefore has no trailing newline, unless the last lines read were
                            // the ones filtered out.
                            if (!foundString && dirstring.Trim() != String.Empty)
                            {
                                readString += dirstring;
                                if (vsdirFileSr.Peek() > -1)
                                    readString += vsdirTempFileSW.NewLine;
                            }
                        }

                        if (readString != String.Empty)
                        {
                            vsdirTempFileSW.Write(readString);
                            success = true;
                        }

                        // Reader and writer are closed before the underlying streams. Closing the
                        // writer flushes buffered text into the temp file before it is copied.
                        vsdirFileSr.Close();
                        vsdirTempFileSW.Close();
                    }
                    vsdirFileS.Close();
                    vsdirTempFileS.Close();

                    if (success)
                    {
                        // Copying with overwrite set to true replaces the original in place. The
                        // temp file is removed afterwards, and a failure there is ignored.
                        File.Copy(tempFileName, vsFile, true);
                        try
                        {
                            File.Delete(tempFileName);
                        }
                        catch {}
                    }
                    
                }
            }
        }

        /// <summary>
        /// Writes data to newName after replacing each template[i] with value[i]. The loop runs
        /// over value's length, so the two arrays are paired by index. Semicolons are then treated
        /// as line breaks: "a;b%RESOURCES%" with value "{G}" gives the lines "a" and "b{G}".
        /// Replacement happens before the split, so a semicolon inside a value also starts a new
        /// line. Returns newName, or an empty string when data is empty.
        /// </summary>
        private static string RenderFile(string data, string newName, string[] template, string[] value)
        {
            FileStream renderFileS = null;
            StreamWriter renderWriter = null;

            if (data != String.Empty)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    data = data.Replace(template[i], value[i]);
                }

                // Creating the folder first lets the nested ObroVikItems and ObroVikItems\IE
                // targets be written on a clean template tree.
                if (!Directory.Exists(Path.GetDirectoryName(newName)))
                    Directory.CreateDirectory(Path.GetDirectoryName(newName));

                // FileMode.Create overwrites an existing file, so running install again replaces
                // previously rendered templates instead of appending to them.
                renderFileS = new FileStream(newName, FileMode.Create, FileAccess.Write);

                if (renderFileS != null)
                {
                    renderWriter = new StreamWriter(renderFileS);
                    if (renderWriter != null)
                    {
                        // Each piece is written with WriteLine, so the file always ends with a
                        // newline. A trailing semicolon in data produces an extra blank last line.
                        string[] writeString = data.Split(';');
                        for (int i = 0; i < writeString.Length; i++)
                        {
                            renderWriter.WriteLine(writeString[i]);
                        }

                        renderWriter.Close();
                    }
                    renderFileS.Close();
                    return newName;
                }
            }
            return "";
        }

        /// <summary>
        /// Like DeleteVSDIR, this filters out the lines matching the criteria and the blank lines,
        /// but every kept line keeps its newline. It then appends data split on semicolons, with
        /// template replaced by value in each piece. It always marks success, so the file is
        /// rewritten even when every old line was removed.
        /// </summary>
        private static void EditVSDIR(string data, string vsFile, string template, string value, string[] criteria)
        {
            FileStream vsdirFileS = null;
            FileStream vsdirTempFileS = null;
            StreamReader vsdirFileSr = null;
            StreamWriter vsdirTempFileSW = null;

            if (File.Exists(vsFile))
            {
                vsdirFileS = new FileStream(vsFile, FileMode.Open, FileAccess.Read);
                string tempFileName = Path.GetFileName(vsFile);
                // The temp file is built the same way as in DeleteVSDIR: "tmp" prefixed to the
                // name, in the same folder as the original.
                tempFileName = Path.GetDirectoryName(vsFile) + "\\tmp" + tempFileName;
                vsdirTempFileS = new FileStream(tempFileName, FileMode.Create, FileAccess.Write);
                if (vsdirFileS != null && vsdirTempFileS != null)
                {
                    string readString = "";
                    string dirstring = "";
                    bool success = false;
                    vsdirFileSr = new StreamReader(vsdirFileS); 
                    vsdirTempFileSW = new StreamWriter(vsdirTempFileS);

                    if ((vsdirFileSr != null) && (vsdirTempFileSW != null))
                    {
                        vsdirFileSr.BaseStream.Seek(0, SeekOrigin.Begin);
                        while (vsdirFileSr.Peek() > -1)
                        {
                            dirstring = vsdirFileSr.ReadLine();

                            bool foundString = false;
                            for (int i = 0; i < criteria.Length; i++)
                            {
                                if (IndexOfOBDELIXString(dirstring, criteria[i]) >= 0)
                                {
                                    foundString = true;
                                    break;
                                }
                            }

                            if (!foundString && dirstring.Trim() != String.Empty)
                            {
                                readString += dirstring;
                                readString += vsdirTempFileSW.NewLine;
                            }
                        }
                        // Kept lines are written first and the new entries after them, so a match
                        // for the criteria is moved to the end of the file rather than updated in
                        // place.
                        vsdirTempFileSW.Write(readString);
                        string[] writeString = data.Split(';');
                        for (int i = 0; i < writeString.Length; i++)
                        {
                            vsdirTempFileSW.WriteLine(writeString[i].Replace(template, value));
                        }

                        success = true;
                        vsdirFileSr.Close();
                        vsdirTempFileSW.Close();
                    }
                    vsdirFileS.Close();
                    vsdirTempFileS.Close();
                    if (success)
                    {
                        File.Copy(tempFileName, vsFile, true);
                        try
                        {
                            File.Delete(tempFileName);
                        }
                        catch {}
                    }
                    
                }
            }
        }

        /// <summary>
        /// Reports whether the given IDE version has a non-empty InstallDir value under its
        /// registry key. installDir is assigned whenever the key opens, so a present but empty
        /// value leaves it as an empty string with a false result; a missing key leaves the
        /// caller's value untouched. Any exception, including a non-string value failing the cast,
        /// yields false.
        /// </summary>
        private static bool CheckInstalledVSVersion(string version, ref string installDir)
        {
            try
            {
                using (OBDELIXRegistry rootKey = OBDELIXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + version, false))
                {
                    if ((rootKey != null) && (rootKey.CurrentKey != null))
                    {
                        installDir = (string)rootKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != String.Empty)
                            return true;
                    }
                }
            }
            catch {}
            return false;
        }

        /// <summary>
        /// Probes versions from newest to oldest (9.0, 8.0, 7.1, 7.0) and returns the first with a
        /// non-empty InstallDir, leaving installDir set to that folder. If none qualifies, it
        /// returns an empty string, and installDir holds whatever the last opened key gave.
        /// </summary>
        private static string GetVSLatestVersion(ref string installDir)
        {
            try
            {
                using (OBDELIXRegistry rootKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\9.0", false))
                {
                    if ((rootKey != null) && (rootKey.CurrentKey != null))
                    {
                        installDir = (string)rootKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != String.Empty)
                            return "9.0";
                    }
                }
            }
            catch {}

            try
            {
                using (OBDELIXRegistry rootKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\8.0", false))
                {
                    if ((rootKey != null) && (rootKey.CurrentKey != null))
                    {
                        installDir = (string)rootKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != String.Empty)
                            return "8.0";
                    }
                }
            }
            catch {}

            try
            {
                using (OBDELIXRegistry rootKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\7.1", false))
                {
                    if ((rootKey != null) && (rootKey.CurrentKey != null))
                    {
                        installDir = (string)rootKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != String.Empty)
                            return "7.1";
                    }
                }
            }
            catch {}

            try
            {
                using (OBDELIXRegistry rootKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\7.0", false))
                {
                    if ((rootKey != null) && (rootKey.CurrentKey != null))
                    {
                        installDir = (string)rootKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != String.Empty)
                            return "7.0";
                    }
                }
            }
            catch {}

            return String.Empty;
        }

        /// <summary>
        /// Builds a semicolon list of every version from 7.0 to 9.0, in ascending order, whose
        /// InstallDir is non-empty. For example, 7.1 and 9.0 installed give "7.1;9.0", and none
        /// installed gives an empty string. Each probe has its own catch, so one unreadable key
        /// does not hide the others.
        /// </summary>
        private static string GetInstalledVSVersions()
        {
            string vsVersions = String.Empty;
            try
            {
                using (OBDELIXRegistry rootKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\7.0", false))
                {
                    if ((rootKey != null) && (rootKey.CurrentKey != null))
                    {
                        string installDir = (string)rootKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != String.Empty)
                        {
                            vsVersions += @"7.0";
                        }
                    }
                }
            }
            catch {}

            //VS .Net 2003
            try
            {
                using (OBDELIXRegistry rootKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\7.1", false))
                {
                    if ((rootKey != null) && (rootKey.CurrentKey != null))
                    {
                        string installDir = (string)rootKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != String.Empty)
                        {
                            // The separator is added only after an earlier entry exists, so the
                            // list never starts with a semicolon.
                            if (vsVersions != String.Empty)
                                vsVersions += ";";
                            vsVersions += @"7.1";
                        }
                    }
                }
            }
            catch {}

            //VS 2005
            try
            {
                using (OBDELIXRegistry rootKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\8.0", false))
                {
                    if ((rootKey != null) && (rootKey.CurrentKey != null))
                    {
                        string installDir = (string)rootKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != String.Empty)
                        {
                            if (vsVersions != String.Empty)
                                vsVersions += ";";
                            vsVersions += @"8.0";
                        }
                    }
                }
            }
            catch {}

            //VS 2008
            try
            {
                using (OBDELIXRegistry rootKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\9.0", false))
                {
                    if ((rootKey != null) && (rootKey.CurrentKey != null))
                    {
                        string installDir = (string)rootKey.CurrentKey.GetValue("InstallDir", "");
                        if (installDir != String.Empty)
                        {
                            if (vsVersions != String.Empty)
                                vsVersions += ";";
                            vsVersions += @"9.0";
                        }
                    }
                }
            }
            catch {}
            return vsVersions;
        }

        /// <summary>
        /// Reads ItemTemplatesDir from one project-type key of the given version. It returns an
        /// empty string when the key or value is missing, and also on any exception, including a
        /// non-string value failing the cast.
        /// </summary>
        private static string GetVCSharpItemsTemplatesPath(string vsVersion)
        {
            try
            {
                using (OBDELIXRegistry vsKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + @"\Projects\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}",
                    false))
                {
                    if (vsKey.CurrentKey != null)
                    {
                        return (string)vsKey.CurrentKey.GetValue("ItemTemplatesDir", "");
                    }
                }
            }
            catch {}
            return String.Empty;
        }

        /// <summary>
        /// Same lookup as the C# getter, against a different project-type key; an empty result
        /// makes the callers skip the VB blocks.
        /// </summary>
        private static string GetVBItemsTemplatesPath(string vsVersion)
        {
            try
            {
                using (OBDELIXRegistry vsKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + @"\Projects\{F184B08F-C81C-45F6-A57F-5ABD9991F28F}",
                    false))
                {
                    if (vsKey.CurrentKey != null)
                    {
                        return (string)vsKey.CurrentKey.GetValue("ItemTemplatesDir", "");
                    }
                }
            }
            catch {}
            return String.Empty;
        }

        /// <summary>
        /// Same lookup against the project-type key used for the C++ blocks.
        /// </summary>
        private static string GetVCItemsTemplatesPath(string vsVersion)
        {
            try
            {
                using (OBDELIXRegistry vsKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + @"\Projects\{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}",
                    false))
                {
                    if (vsKey.CurrentKey != null)
                    {
                        return (string)vsKey.CurrentKey.GetValue("ItemTemplatesDir", "");
                    }
                }
            }
            catch {}
            return String.Empty;
        }

        /// <summary>
        /// Same lookup against the project-type key used for the J# blocks.
        /// </summary>
        private static string GetVJSharpItemsTemplatesPath(string vsVersion)
        {
            try
            {
                using (OBDELIXRegistry vsKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + @"\Projects\{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}",
                    false))
                {
                    if (vsKey.CurrentKey != null)
                    {
                        return (string)vsKey.CurrentKey.GetValue("ItemTemplatesDir", "");
                    }
                }
            }
            catch {}
            return String.Empty;
        }

        /// <summary>
        /// Same lookup against the project-type key used for the Chrome blocks.
        /// </summary>
        private static string GetChromeItemsTemplatesPath(string vsVersion)
        {
            try
            {
                using (OBDELIXRegistry vsKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + @"\Projects\{656346D9-4656-40DA-A068-22D5425D4639}",
                    false))
                {
                    if (vsKey.CurrentKey != null)
                    {
                        return (string)vsKey.CurrentKey.GetValue("ItemTemplatesDir", "");
                    }
                }
            }
            catch {}
            return String.Empty;
        }

        /// <summary>
        /// Reads ProjectTemplatesDir instead of ItemTemplatesDir from the same key as the C# item
        /// getter, and returns an empty string on any failure.
        /// </summary>
        private static string GetVCSharpProjectsTemplatesPath(string vsVersion)
        {
            try
            {
                using (OBDELIXRegistry vsKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + @"\Projects\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}",
                    false))
                {
                    if (vsKey.CurrentKey != null)
                    {
                        return (string)vsKey.CurrentKey.GetValue("ProjectTemplatesDir", "");
                    }
                }
            }
            catch {}
            return String.Empty;
        }

        /// <summary>
        /// The ProjectTemplatesDir counterpart of the VB item getter, with the same empty-string
        /// result on failure.
        /// </summary>
        private static string GetVBProjectsTemplatesPath(string vsVersion)
        {
            try
            {
                using (OBDELIXRegistry vsKey = OBDELIXRegistry.LocalMachine.OpenKey(@"Software\Microsoft\VisualStudio\" + vsVersion + @"\Projects\{F184B08F-C81C-45F6-A57F-5ABD9991F28F}",
                    false))
                {
                    if (vsKey.CurrentKey != null)
                    {
                        return (string)vsKey.CurrentKey.GetValue("ProjectTemplatesDir", "");
                    }
                }
            }
            catch {}
            return String.Empty;
        }		
		
        /// <summary>
        /// Opens the product's per-assembly key, named by fullName, and returns true when any
        /// value's data equals frameworkVersion, ignoring case. A value that is not a string throws
        /// in the cast and ends the scan with false, even if a later value would have matched.
        /// </summary>
        private static bool IsProductInstalled(string frameworkVersion, string fullName)
        {
            try
            {
                using (OBDELIXRegistry rootKey = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\ObroVik\InstalledProducts\ObroVik 2009 .NET for Internet Explorer\" + fullName, false))
                {
                    if (rootKey != null)
                    {
                        if (rootKey.CurrentKey != null)
                        {
                            string[] names = rootKey.CurrentKey.GetValueNames();
                            for (int i = 0; i < names.Length; i++)
                            {
                                if (CompareOBDELIXStrings((string)rootKey.CurrentKey.GetValue(names[i], String.Empty), frameworkVersion))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch {}
            return false;
        }

        private static void SetFullPathForMscoree(Assembly assembly, RegistrationServices regService, string mscoreePath)
        {
            // This method is needed to correct work with different versions of .NET Framework
            // (if the system has .NET Framework x.x installed and assembly is marked as using
            // .NET Framework y.y)

            Guid classGuid = Guid.Empty;
            string progId, classRegKeyName;
            // Only the types the registration service would expose to COM are visited. Each one
            // has its own try, so a failure on one type still lets the rest be processed.
            Type[] exportableClasses = regService.GetRegistrableTypesInAssembly(assembly);
            foreach(Type t in exportableClasses)
            {
                try
                {
                    classGuid = t.GUID;
                    progId = regService.GetProgIdForType(t);
                    if ((classGuid != Guid.Empty) && (progId != String.Empty))
                    {
                        // Guid.ToString() gives the hyphenated form without braces, so braces are
                        // added to match the registry key name, as in CLSID\{...}\ProgID.
                        using (OBDELIXRegistry progIdKey = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{" + classGuid.ToString() + "}\\ProgID", false))
                        {
                            if (progIdKey.CurrentKey != null)
                            {
                                classRegKeyName = (string)progIdKey.CurrentKey.GetValue("", String.Empty);
                                // The InprocServer32 entry is rewritten only when the registered
                                // ProgID matches the type's own ProgID. This confirms that the
                                // CLSID key really belongs to this type before it is changed.
                                if (CompareOBDELIXStrings(classRegKeyName, progId))
                                {
                                    using (OBDELIXRegistry mscoreeKey = OBDELIXRegistry.ClassesRoot.OpenKey("CLSID\\{" + classGuid.ToString() + "}\\InprocServer32", true))
                                    {
                                        if (mscoreeKey != null)
                                        {
                                            // An empty mscoreePath selects mscoree.dll in the
                                            // system folder; otherwise the file name is joined to
                                            // the given folder. The default value of
                                            // InprocServer32 thus becomes a full path instead of a
                                            // bare file name.
                                            if (mscoreePath == string.Empty)
                                                mscoreeKey.CurrentKey.SetValue("", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
                                            else
                                                mscoreeKey.CurrentKey.SetValue("", Path.Combine(mscoreePath, "mscoree.dll"));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch {}
            }
        }
        
        /// <summary>
        /// Loads the wizard assembly from Bin\Package\VS2005 and registers it for COM with the
        /// SetCodeBase flag, which records the assembly's file location in the registry. The result
        /// of RegisterAssembly is not acted on, and the mscoree path correction runs either way.
        /// </summary>
        private static void WizardRegistration(string installPath, string assemblyName)
        {
            string resourceWizardUIDestDir = Path.Combine(installPath, "Bin\\Package\\VS2005");

            Assembly asm = Assembly.LoadFrom(Path.Combine(resourceWizardUIDestDir, assemblyName + ".dll"));

            RegistrationServices regSrv = new RegistrationServices();
            if (regSrv.RegisterAssembly(asm, AssemblyRegistrationFlags.SetCodeBase))
            {
            }
            SetFullPathForMscoree(asm, regSrv, String.Empty);
        }
        
        /// <summary>
        /// Registers the library from Bin for COM and exports and registers its type library, adds
        /// it to the global assembly cache, and creates a marker key named after its full name.
        /// LoadFrom throws when the file is missing, and nothing here catches it.
        /// </summary>
        private static void AssemblyRegistration(string installPath, string assemblyName)
        {
            string installBin = Path.Combine(installPath, "Bin");
            Assembly asm = Assembly.LoadFrom(Path.Combine(installBin, assemblyName + ".dll"));
            if (asm != null)
            {
                // COM registration and type library export run only when the assembly is not
                // already in the cache. Reinstalling a cached build skips them, but the cache add
                // and marker key below still run.
                if (!GACInstall.IsInstalled(asm.FullName))
                {
                    //DO NOT REGISTER IN .NET 1.x!
                    //Assembly must be explicitly loaded into the correct version of the .NET runtime by using the
                    //System.Reflection.Assembly class before calling this method. This prevents the default .NET
                    //runtime from loading assemblies into the wrong version of the runtime.
                    RegistrationServices regSrv = new RegistrationServices();
                    regSrv.RegisterAssembly(asm, AssemblyRegistrationFlags.None);

                    SetFullPathForMscoree(asm, regSrv, String.Empty);
                    
                    TypelibExporter exp = new TypelibExporter();
                    // The exported type library is registered under the exporter's TLBName, with
                    // that file's folder passed as the help directory.
                    System.Runtime.InteropServices.ComTypes.ITypeLib iblTypeLib = exp.ExportAssembly(asm);
                    if (iblTypeLib != null)
                        RegisterTypeLib(iblTypeLib, exp.TLBName, Path.GetDirectoryName(exp.TLBName));
                }

                // The same Bin path is passed twice to the cache install, once for each parameter.
                GACInstall.AddAssemblyToCache(Path.Combine(installBin, assemblyName + ".dll"), Path.Combine(installBin, assemblyName + ".dll"));

                // The empty using block only creates the key and closes it at once. The key path
                // matches the one IsProductInstalled reads, with the assembly's full name as the
                // last segment.
                using (OBDELIXRegistry obdelixKey = OBDELIXRegistry.LocalMachine.CreateKey(@"SOFTWARE\ObroVik\InstalledProducts\ObroVik 2009 .NET for Internet Explorer\" + asm.FullName))
                {
                }
            }
        }

        /// <summary>
        /// A public static list of source file names. It is neither readonly nor a copy, so any
        /// code holding the class can replace the array or change its elements.
        /// </summary>
        public static string[] obdelixSourceFiles = new string[] {
                                                "About.cs",
                                                "OBDELIXCollections.cs",
                                                "OBDELIXConvertors.cs",
                                                "OBDELIXDesigners.cs",
                                                "OBDELIXEditors.cs",
                                                "OBDELIXErrorForm.cs",
                                                "OBDELIXExceptionManager.cs",
                                                "ADXIEAppEvents.cs",
                                                "ADXIEBar.cs",
                                                "ADXIEBarItem.cs",
                                                "ADXIECommandItem.cs",
                                                "ADXIEContextMenuCommandItem.cs",
                                                "ADXIEKeyboardShortcut.cs",
                                                "ADXIEModule.cs",
                                                "ADXIEToolBar.cs",
                                                "ADXIEToolBarItem.cs",
                                                "ADXIEUserControl.cs",
                                                "Common.cs",
                                                "Interfaces.cs",
                                                "ADXIEHTMLDocEvents.cs",
                                                "ADXIEHTMLEvents.cs",
                                                "ADXIECommandBar.cs",
                                                "ADXIECommandBarAdvancedControl.cs",
                                                "ADXIECommandBarButton.cs",
                                                "ADXIECommandBarControl.cs",
                                                "ADXIECommandBarPopup.cs",
                                                "ADXIECommandButton.cs",
                                                "ADXIECommandDropDown.cs",
                                                "ADXIECommands.cs",
                                                "ADXIEContextMenu.cs",
                                                "OBDELIXCommandBarEditorForm.cs",
                                                "ADXIECommandsEditorForm.cs",
                                                "ADXIEContextMenuEditorForm.cs",
                                                "ADXIEContextMenuPopupItem.cs",
                                                "ADXIEContextMenuSeparatorItem.cs",
                                                "ADXIECustomCommand.cs",
                                                "ADXIECustomCommandBar.cs",
                                                "ADXIECustomContextMenuCommandItem.cs",
                                                "ADXIECustomMenuItem.cs",
                                                "ContextMenuSubClass.cs",
                                                "CommonSubClasses.cs",
                                                "MainMenuSubClass.cs",
                                                "ADXIEMainMenu.cs",
                                                "ADXIEMainMenuEditorForm.cs",
                                                "ADXIEMainMenuItem.cs",
                                                "ADXIEMenuItem.cs",
                                                "ADXIEPopupMenuItem.cs",
                                                "ADXIESeparatorMenuItem.cs"};
    }
}
