/*
 * Adds register, unregister and locate-output commands for a selected add-in project to the Visual
 * Studio IDE, and serves icons, bitmaps and strings from a satellite resource DLL loaded as a data
 * file. Initialize gets the DTE, hooks the build begin and done events, and maps the resource DLL.
 * A register or unregister command records the mode, project kind and expected output path in
 * fields, changes the project's COM-registration or post-build settings, saves the project and
 * starts a rebuild. DoBeforeBuild then stages loader files and shows a progress form, and
 * DoAfterBuild passes the built output to RegistrationRunner.Execute. The static COM register and
 * unregister functions write or remove the package's own registry entries under the \8.0 and \9.0
 * roots, depending on installed-product flags.
 */
namespace ObroVik.IE.Wizard
{
    using System;
    using System.Drawing;
    using System.Text;
    using System.Xml;
    using System.Windows.Forms;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Collections;
    using System.Configuration;
    using System.Configuration.Install;
    using System.Security;
    using System.Security.Principal;
    using System.Security.Cryptography;
    using System.Runtime.Versioning;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio;
    using ObroVik.RegAddin;
    using PelteLor;
    using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
    using Constants = Microsoft.VisualStudio.OLE.Interop.Constants;
    using Configuration = EnvDTE.Configuration;
    using Microsoft.VisualStudio.VCProjectEngine;
    using VSLangProj;
    using VSLangProj2;
    using VSLangProj80;
    using EnvDTE;
    using System.IO;
    using System.Globalization;
    using System.ComponentModel;
    using Microsoft.Win32;

    /// <summary>
    /// PackageRegister and PackageUnregister read these attributes back through
    /// GetCustomAttributes. Both do nothing unless all six ADX attributes are present and the
    /// default registry root is non-empty. The Guid attribute is not part of that check.
    /// </summary>
    [ADXPackageRegistration]
    [ADXRegisterLoadKey("Standard", "5.0", "ObroVik 2009 .NET for Internet Explorer", "ObroVik", 207)]
    [Guid("5553163E-0342-415f-BB96-6068F4F44CA7")]
    [ADXDefaultRegistryRoot(@"Software\Microsoft\VisualStudio")]
    [ADXRegisterAutoLoad("F1536EF8-92EC-443C-9ED7-FDADF150DA82")]
    [ADXProvideMenuResource(1000, 1)]
	[ADXInstalledProductRegistration(UseInterface = true)]
    public class ADXIEPackage : VSPackage, IVsInstalledProduct, IWin32Window
    {
        #region DLL_LOAD
        /// <summary>
        /// Used only with LOAD_LIBRARY_AS_DATAFILE, so the resource DLL is mapped for resource
        /// lookups and its code is not run. The handle is kept in hDllModule and freed in Dispose.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr LoadLibraryEx([MarshalAs(UnmanagedType.LPWStr)]string strFileName, IntPtr hFile, uint ulFlags);

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);
        #endregion

        #region DLL_RESOURCES_IMPORT
        /// <summary>
        /// Each resource call below takes an integer id wrapped in an IntPtr. Win32 reads a pointer
        /// value below 0x10000 as an integer resource identifier rather than as a string name.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr FindResource(IntPtr hModule, IntPtr pName, IntPtr pType);

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadResource(IntPtr hModule, IntPtr hResource);

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern uint SizeofResource(IntPtr hModule, IntPtr hResource);

        [DllImport("Kernel32.dll")]
        public static extern IntPtr LockResource(IntPtr hGlobal);

        [DllImport("Kernel32.dll")]
        public static extern int FreeResource(IntPtr hglbResource);

        /// <summary>
        /// Callback that EnumResourceNames calls once for each resource name. Returning true
        /// continues the enumeration and returning false stops it.
        /// </summary>
        public delegate bool EnumResNameProc(IntPtr hModule, IntPtr pType, IntPtr pName, IntPtr param);

        /// <summary>
        /// The call is synchronous, so the delegate created at each call site stays referenced for
        /// as long as the native code can invoke it.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int EnumResourceNames(IntPtr hModule, IntPtr pType, EnumResNameProc enumFunc, IntPtr param);

        [DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr LoadIcon(IntPtr hInstance, IntPtr pName);

        [DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr LoadBitmap(IntPtr hInstance, IntPtr pName);

        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr ExtractIcon(IntPtr hInstance, [MarshalAs(UnmanagedType.LPWStr)] string strFileName, uint uiIconIndex);

        /// <summary>
        /// Standard Win32 resource type identifiers, passed as the type argument to FindResource
        /// and EnumResourceNames.
        /// </summary>
        public static readonly IntPtr RT_ICON = new IntPtr(3);
        public static readonly IntPtr RT_GROUP_ICON = new IntPtr(14);
        public static readonly IntPtr RT_BITMAP = new IntPtr(2);
        public static readonly IntPtr RT_STRING = new IntPtr(6);
        /// <summary>
        /// Flag for LoadLibraryEx that maps the module as data only, without running its entry
        /// point.
        /// </summary>
        public static readonly UInt32 LOAD_LIBRARY_AS_DATAFILE = 0x00000002;
        #endregion

        #region Global variables
        /// <summary>
        /// Initialize joins relativePath and dllName under the folder that holds this package's
        /// assembly, giving "&lt;assembly folder&gt;\1033\" followed by the DLL name.
        /// </summary>
        private String dllName = "ObroVik.IEWizardUI.dll";
        /// <summary>
        /// IntPtr.Zero means no resource DLL is loaded. Every resource accessor checks this first
        /// and then returns false, null or an empty string.
        /// </summary>
        private IntPtr hDllModule = IntPtr.Zero;
        /// <summary>
        /// Shared scratch list filled by the enumeration callbacks. Each Get*Names method clears it
        /// before enumerating, so a second call overwrites the first call's results, and calls must
        /// not overlap.
        /// </summary>
        private ArrayList objectList = null;
        private String relativePath = @"1033\";
        /// <summary>
        /// Kept in a field so the DTE event source stays referenced while the two handlers are
        /// attached. Dispose detaches them.
        /// </summary>
        private BuildEvents buildEvents = null;
        /// <summary>
        /// Full path of the assembly the pending register or unregister will act on. An empty value
        /// means nothing is pending, and both build handlers skip their output work.
        /// </summary>
        private String primaryOutput = String.Empty;
        /// <summary>
        /// Set by the menu commands and cleared at the end of DoBeforeBuild. The folder and
        /// configuration name below are captured in DoBeforeBuild because DoAfterBuild runs after
        /// currentProject is already null.
        /// </summary>
        private Project currentProject = null;
        private string currentProjectFolder = String.Empty;
        private string currentConfigurationName = String.Empty;
        private string currentProjectKind = String.Empty;
        /// <summary>
        /// Chooses the setting each rebuild method writes and the verb DoAfterBuild shows. It is
        /// reset to Unknown after every build.
        /// </summary>
        private ADXMode mode = ADXMode.Unknown;
        private _DTE application = null;
        /// <summary>
        /// The invariant culture makes the case-insensitive comparisons below give the same answer
        /// whatever the user's culture is.
        /// </summary>
        private CultureInfo wizardLocalization = CultureInfo.InvariantCulture;
        private ArrayList slnProjects = null;
        private string fullDllName;
        private string rootPath;
        /// <summary>
        /// Progress window shown between build begin and build done. Every path that ends a
        /// registration disposes it and sets it back to null.
        /// </summary>
        private ProgressForm progress = null;
        /// <summary>
        /// Set true by the rebuild methods just before they start a build. DoBeforeBuild uses it to
        /// tell a build started by this package from one started by the user, then sets it back to
        /// false.
        /// </summary>
        private bool registrationProcessStarted = false;
        #endregion

        /// <summary>
        /// The list is created here rather than in Initialize, so Dispose can call objectList.Clear
        /// even when Initialize never ran.
        /// </summary>
        public ADXIEPackage()
        {
            objectList = new ArrayList();
        }

        public override String ToString()
        {
            return "ObroVik 2009 .NET for Internet Explorer Package";
        }

        /// <summary>
        /// Gives the IDE main window as the owner for the message boxes shown by this class. It
        /// needs application, which Initialize sets; before that, reading it throws.
        /// </summary>
        public IntPtr Handle
        {
            get { return application.MainWindow.HWnd; }
        }

        /// <summary>
        /// Must run before any command or resource call. It wires the DTE and build events first,
        /// then loads the resource DLL.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // Outside a hosting IDE this service can be null. In that case application and
            // buildEvents stay null and no build handlers are attached.
            IOleServiceProvider irpSP = GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;
            if (irpSP != null)
            {
                using (ServiceProvider sp = new ServiceProvider(irpSP))
                {
                    application = sp.GetService(typeof(_DTE)) as _DTE;
                    buildEvents = application.Events.BuildEvents;
                    buildEvents.OnBuildBegin += new _dispBuildEvents_OnBuildBeginEventHandler(DoBeforeBuild);
                    buildEvents.OnBuildDone += new _dispBuildEvents_OnBuildDoneEventHandler(DoAfterBuild);
                }
            }

            slnProjects = new ArrayList();
            // Resolves the resource DLL relative to this assembly's location, not to the process
            // working directory.
            rootPath = Path.GetDirectoryName((GetType()).Assembly.Location);
            fullDllName = Path.Combine(rootPath, relativePath + dllName);
            // When the DLL is missing, hDllModule stays Zero and every resource method returns its
            // default result.
            if (File.Exists(fullDllName))
            {
                hDllModule = LoadLibraryEx(fullDllName, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            }
        }

        #region ADX String Methods
        /// <summary>
        /// Case-insensitive equality under wizardLocalization. For example, "Adxie" compared with
        /// "ADXIE" returns true.
        /// </summary>
        private Boolean CompareADXStrings(String str1, String str2)
        {
            if (String.Compare(str1, str2, true, this.wizardLocalization) == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the first case-insensitive match position, or -1 when there is none. Callers
        /// test &gt;= 0 to mean "contains", so a match at index 0 counts.
        /// </summary>
        private int IndexOfADXString(String source, String str)
        {
            return this.wizardLocalization.CompareInfo.IndexOf(source, str, CompareOptions.IgnoreCase);
        }
        #endregion

        #region Code that handles the ADX Menu Commands
        /// <summary>
        /// Handles the three commands of this package's command group. Register and unregister
        /// follow the same path and differ only in mode. Unknown command ids return
        /// OLECMDERR_E_NOTSUPPORTED, and other groups return OLECMDERR_E_UNKNOWNGROUP.
        /// </summary>
        protected override int  Exec(ref Guid guidCmdGroup, uint cmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
 	        int retVal = VSConstants.S_OK;
            if (guidCmdGroup == GuidList.guidOBDELIXPackageCmdSet)
            {
                bool bVisible = true;
                _DTE dteObj = null;
                Project project = null;
                switch (cmdID)
                {
                    case PkgCmdIDList.IDM_REGISTER_ADX_PROJECT:
                        if(IsEnabled(ref dteObj, ref bVisible, ref project))
                        {
                            this.mode = ADXMode.Register;
                            this.currentProject = project;
                            // Upper-casing the project Kind lets it match the upper-case GUID
                            // constants in the switch. Kinds not listed there get no rebuild.
                            this.currentProjectKind = NativeMethods.ToUpperADXString(this.currentProject.Kind);
                            // The solution build object provides the active solution configuration
                            // name. The rebuild methods use that name to pick the matching project
                            // configuration.
                            SolutionBuild sb = ((_Solution)dteObj.Solution).SolutionBuild;
                            // The output path is worked out before the build starts, so
                            // DoBeforeBuild knows which folder to clean and DoAfterBuild knows
                            // which file to register.
                            this.primaryOutput = this.GetPrimaryOutput(project, sb);
                            try
                            {
                                switch(currentProjectKind)
                                {
                                    case ProjectGuids.VB_GUID_STRING:
                                    case ProjectGuids.CS_GUID_STRING:
                                    case ProjectGuids.VSTO_GUID_STRING:
                                        // This only starts the build. The actual registration
                                        // happens later, in DoAfterBuild, when the build-done
                                        // event fires.
                                        this.VSLangRebuild(this.currentProject, sb);
                                        break;

                                    case ProjectGuids.CPP_GUID_STRING:
                                        this.VCRebuild(this.currentProject, sb);
                                        break;

                                    case ProjectGuids.CHROME_GUID_STRING:
                                        this.ChromeRebuild(this.currentProject, sb);
                                        break;
                                }
                            }
                            catch (Exception err)
                            {
                                NativeMethods.DoError(this, err);
                            }
                            sb = null;
                        }
                        // Returns S_OK even when IsEnabled refused, so the command counts as
                        // handled and no other handler receives it.
                        retVal = VSConstants.S_OK;
                        break;

	                case PkgCmdIDList.IDM_UNREGISTER_ADX_PROJECT:
                        if(IsEnabled(ref dteObj, ref bVisible, ref project))
                        {
                            // Same flow as register. Unregister mode makes the rebuild methods
                            // turn COM registration or the post-build step off, and DoAfterBuild
                            // reports "unregistration".
                            this.mode = ADXMode.Unregister;
                            this.currentProject = project;
                            this.currentProjectKind = NativeMethods.ToUpperADXString(this.currentProject.Kind);
                            SolutionBuild sb = ((_Solution)dteObj.Solution).SolutionBuild;
                            this.primaryOutput = this.GetPrimaryOutput(project, sb);
                            try
                            {
                                switch(NativeMethods.ToUpperADXString(this.currentProject.Kind))
                                {
                                    case ProjectGuids.VB_GUID_STRING:
                                    case ProjectGuids.CS_GUID_STRING:
                                    case ProjectGuids.VSTO_GUID_STRING:
                                        this.VSLangRebuild(this.currentProject, sb);
                                        break;

                                    case ProjectGuids.CPP_GUID_STRING:
                                        this.VCRebuild(this.currentProject, sb);
                                        break;
                                    
                                    case ProjectGuids.CHROME_GUID_STRING:
                                        this.ChromeRebuild(this.currentProject, sb);
                                        break;
                                }
                            }
                            catch (Exception err)
                            {
                                NativeMethods.DoError(this, err);
                            }
                            sb = null;
                        }
                        retVal = VSConstants.S_OK;
                        break;

	                case PkgCmdIDList.IDM_LOCATE_ADX_OUTPUT:
                        if(IsEnabled(ref dteObj, ref bVisible, ref project))
                        {
                            // primaryOutput is set here too, but registrationProcessStarted stays
                            // false. The next DoBeforeBuild therefore clears it before any
                            // registration step could use it.
                            this.currentProject = project;
                            this.currentProjectKind = NativeMethods.ToUpperADXString(this.currentProject.Kind);
                            SolutionBuild sb = ((_Solution)dteObj.Solution).SolutionBuild;
                            this.primaryOutput = this.GetPrimaryOutput(project, sb);
                            // The command warns when the output is missing. If the output exists,
                            // Windows Explorer is opened with the output selected.
                            if (System.IO.File.Exists(this.primaryOutput))
                                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + this.primaryOutput + "\"");
                            else
                                MessageBox.Show(this, "The project is not built.", "ObroVik", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        break;
		
	                default:
                        retVal = (int)Constants.OLECMDERR_E_NOTSUPPORTED;
		                break;
                }
                // Drops the local COM references once the command has finished.
                dteObj = null;
                project = null;
            }
            else
                retVal = (int)Constants.OLECMDERR_E_UNKNOWNGROUP;
            return retVal;
        }
        #endregion

        #region Results project generation

        /// <summary>
        /// This returns true only when exactly one project is selected and that project references
        /// ObroVik.IE or ADXIE, unless it also references one of the listed other product
        /// assemblies. It returns false as soon as one of those is found. As output, visible is set
        /// false when no project is selected, and project is set only when exactly one is selected.
        /// </summary>
        private bool IsEnabled(ref _DTE dteObj, ref bool visible, ref Project project)
        {
            bool retVal = false;
            IOleServiceProvider irpSP = GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;
            if (irpSP != null)
            {
                using (ServiceProvider sp = new ServiceProvider(irpSP))
                {
                    try
                    {
                        _DTE app = null;
                        try
                        {
                            // A failed service lookup is swallowed. app then stays null, and the
                            // method returns false without changing visible.
                            app = sp.GetService(typeof(_DTE)) as _DTE;
                        }
                        catch
                        { }

                        if (app != null)
                        {
                            dteObj = app;
                            Array projArr = null;
                            try
                            {
                                // ActiveSolutionProjects holds the projects selected in Solution
                                // Explorer. If reading it throws, the method returns false at
                                // once.
                                projArr = app.ActiveSolutionProjects as System.Array;
                            }
                            catch
                            {
                                return retVal;
                            }

                            // With two or more selected projects, visible is left unchanged,
                            // project stays null and the result is false.
                            if (projArr.Length == 0)
                            {
                                visible = false;
                            }
                            else if (projArr.Length == 1)
                            {
                                visible = true;
                                project = projArr.GetValue(0) as Project;

                                try
                                {
                                    // When project.Object is not a VSProject, vsProject is null.
                                    // The References access then throws, and the surrounding catch
                                    // leaves retVal false.
                                    VSProject vsProject = project.Object as VSProject;
                                    References references = vsProject.References;
                                    int nCount = references.Count;
                                    if (nCount > 0)
                                    {
                                        String refName;
                                        Reference reference;
                                        // EnvDTE collections are 1-based. A match on one of the
                                        // first two names sets true but the loop goes on, so a
                                        // later listed product reference still switches the result
                                        // to false.
                                        for (int i = 1; i <= nCount; i++)
                                        {
                                            try
                                            {
                                                // A reference that fails to load is skipped, and the
                                                // scan continues with the next index.
                                                reference = references.Item(i);
                                                if (reference != null)
                                                {
                                                    refName = reference.Name;
                                                    if (CompareADXStrings(refName, "OBROVIK.IE") || CompareADXStrings(refName, "ADXIE"))
                                                    {
                                                        retVal = true;
                                                    }
                                                    else if (CompareADXStrings(refName, "OBROVIK.MSO.2005") || CompareADXStrings(refName, "OBROVIK.RTD.2005") || CompareADXStrings(refName, "OBROVIK.SMARTTAG.2005"))
                                                    {
                                                        retVal = false;
                                                        break;
                                                    }
                                                }
                                            }
                                            catch
                                            { }
                                        }
                                    }
                                }
                                catch
                                { }
                            }
                            app = null;
                        }
                    }
                    catch (Exception err)
                    {
                        NativeMethods.DoError(this, err);
                    }
                }
            }
            return retVal;
        }
        
        #endregion

        #region VSPackage implementation overrides and helpers

        protected override void ResetDefaults(uint flags)
        {
            //We don't support this function
        }

        /// <summary>
        /// Always lets the IDE close without asking the user anything.
        /// </summary>
        protected override bool QueryClose()
        {
            return true;
        }

        /// <summary>
        /// This package creates no tool windows, so the request is refused with E_NOTIMPL.
        /// </summary>
        protected override int CreateTool(ref Guid guidPersistenceSlot)
        {
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Releases the mapped resource DLL and detaches the build handlers. Removing with new
        /// delegate instances works because delegates are equal when their target and method match.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (hDllModule != IntPtr.Zero)
            {
                FreeLibrary(hDllModule);
                hDllModule = IntPtr.Zero;
            }
            if (buildEvents != null)
            {
                buildEvents.OnBuildBegin -= new _dispBuildEvents_OnBuildBeginEventHandler(DoBeforeBuild);
                buildEvents.OnBuildDone -= new _dispBuildEvents_OnBuildDoneEventHandler(DoAfterBuild);
            }
            objectList.Clear();
            base.Dispose (disposing);
        }

        /// <summary>
        /// Streams the project file on disk and returns the OutputPath text from a PropertyGroup
        /// whose Condition contains the configuration name. For example, with configuration
        /// "Debug", Condition " '$(Configuration)' == 'Debug' " matches, and a later
        /// &lt;OutputPath&gt;bin\Debug&lt;/OutputPath&gt; returns "bin\Debug". A parse or read
        /// failure returns an empty string.
        /// </summary>
        private string GetChromeOutputPath(string fullPath, string configuration)
        {
            bool bInsidePropertyGroup = false;

            XmlTextReader myXmlTextReader = null;
            string retVal = String.Empty;

            try
            {
                myXmlTextReader = new XmlTextReader(fullPath);
                // With no resolver, external DTDs and entities referenced by the project file are
                // not fetched.
                myXmlTextReader.XmlResolver = null;

                //Moves the reader to the root element.
                myXmlTextReader.MoveToContent();
                myXmlTextReader.Read();

                while (!myXmlTextReader.EOF)
                {
                    // Read moves to the next node, and MoveToContent then skips whitespace,
                    // comments and processing instructions, so only content nodes are tested.
                    myXmlTextReader.Read();
                    myXmlTextReader.MoveToContent();
                    if (myXmlTextReader.NodeType == XmlNodeType.Element)
                    {
                        if (NativeMethods.CompareADXStrings(myXmlTextReader.Name, "PropertyGroup"))
                        {
                            // Each new PropertyGroup clears the flag. The flag is set again only
                            // when this group's Condition matches.
                            bInsidePropertyGroup = false;
                            if (myXmlTextReader.HasAttributes)
                            {
                                String condition = myXmlTextReader.GetAttribute("Condition");
                                // Only a match found past index 0 of the Condition text sets the
                                // flag.
                                if (NativeMethods.IndexOfADXString(condition, configuration) > 0) bInsidePropertyGroup = true;
                            }
                        }
                        else if (bInsidePropertyGroup && NativeMethods.CompareADXStrings(myXmlTextReader.Name, "OutputPath"))
                        {
                            // ReadElementString returns the element's text content. An empty
                            // element is passed over and the search continues.
                            if (!myXmlTextReader.IsEmptyElement) return myXmlTextReader.ReadElementString();
                        }
                    }
                }
            }
            catch
            { }
            finally
            {
                if (myXmlTextReader != null) myXmlTextReader.Close();
            }

            return String.Empty;
        }

        /// <summary>
        /// Computes the full path of the file a project's active configuration builds. Managed
        /// kinds read the project and configuration properties, the C++ kind asks a matching
        /// configuration late-bound for its PrimaryOutput, and the CHROME_GUID_STRING kind parses
        /// the saved project file. Any other kind throws.
        /// </summary>
        private string GetPrimaryOutput(Project project, SolutionBuild solutionBuild)
        {
            string retVal = String.Empty;
            Property pr;
            string fullPath = String.Empty;
            string fileName = String.Empty;

            switch (NativeMethods.ToUpperADXString(project.Kind))
            {
                case ProjectGuids.VB_GUID_STRING:
                case ProjectGuids.VSTO_GUID_STRING:
                case ProjectGuids.CS_GUID_STRING:
                    pr = null;
                    fullPath = String.Empty;
                    fileName = String.Empty;
                    // Project properties are read by a 1-based index. FullPath gives the project
                    // folder and OutputFileName gives the file name, for example "Foo.dll".
                    for (int i = 1; i <= project.Properties.Count; i++)
                    {
                        pr = project.Properties.Item(i);
                        if (CompareADXStrings(pr.Name, "FULLPATH")) fullPath = (String)pr.Value;
                        else if (CompareADXStrings(pr.Name, "OUTPUTFILENAME")) fileName = (String)pr.Value;
                    }
                    Configuration activeConfiguration = project.ConfigurationManager.ActiveConfiguration;
                    // A relative output path is resolved against the project folder. For example,
                    // "C:\P\" with "bin\Debug\" gives "C:\P\bin\Debug\", and adding the file name
                    // gives "C:\P\bin\Debug\Foo.dll". A rooted path is used as it is.
                    String outPath = Convert.ToString(activeConfiguration.Properties.Item("OutputPath").Value);
                    if (outPath != String.Empty)
                    {
                        if (Path.IsPathRooted(outPath))
                        {
                            retVal = Path.Combine(outPath, fileName);
                        }
                        else
                        {
                            retVal = Path.GetFullPath((Path.Combine(fullPath, outPath)));
                            retVal = Path.Combine(retVal, fileName);
                        }
                    }
                    else
                        retVal = Path.Combine(fullPath, fileName);
                    break;

                case ProjectGuids.CPP_GUID_STRING:
                    // The C++ project object is used through late-bound reflection calls. It takes
                    // the first configuration whose name contains the active solution
                    // configuration name, so "Debug|Win32" matches "Debug". If none matches, the
                    // result stays empty.
                    Object excProj = project.Object;
                    Object configurations = excProj.GetType().InvokeMember("Configurations", System.Reflection.BindingFlags.GetProperty, null, excProj, null);
                    Int32 count = Convert.ToInt32(configurations.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty, null, configurations, null));
                    object conf;
                    string name;
                    for (int i = 1; i <= count; i++)
                    {
                        conf = configurations.GetType().InvokeMember("Item", System.Reflection.BindingFlags.InvokeMethod, null, configurations, new object[] { i });
                        name = Convert.ToString(conf.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, conf, null));
                        if (IndexOfADXString(name, solutionBuild.ActiveConfiguration.Name) >= 0)
                        {
                            retVal = Convert.ToString(conf.GetType().InvokeMember("PrimaryOutput", System.Reflection.BindingFlags.GetProperty, null, conf, null));
                            break;
                        }
                    }
                    break;

                case ProjectGuids.CHROME_GUID_STRING:
                    try
                    {
                        // Saving first writes the current settings to disk, because
                        // GetChromeOutputPath reads the project file rather than the in-memory
                        // project. A failed save is ignored.
                        project.Save(project.FullName);
                    }
                    catch
                    { }
                    pr = null;
                    fullPath = String.Empty;
                    fileName = String.Empty;
                    for (int i = 1; i <= project.Properties.Count; i++)
                    {
                        pr = project.Properties.Item(i);
                        // Here the name comes from AssemblyName. When an output path is found, the
                        // extension is replaced with ".dll", so "Foo" becomes "...\Foo.dll".
                        if (CompareADXStrings(pr.Name, "FULLPATH")) fullPath = (String)pr.Value;
                        else if (CompareADXStrings(pr.Name, "ASSEMBLYNAME")) fileName = (String)pr.Value;
                    }
                    outPath = GetChromeOutputPath(project.FullName, project.ConfigurationManager.ActiveConfiguration.ConfigurationName);
                    if (outPath != String.Empty)
                    {
                        if (Path.IsPathRooted(outPath))
                        {
                            retVal = Path.Combine(outPath, Path.GetFileNameWithoutExtension(fileName) + ".dll");
                        }
                        else
                        {
                            retVal = Path.GetFullPath((Path.Combine(fullPath, outPath)));
                            retVal = Path.Combine(retVal, Path.GetFileNameWithoutExtension(fileName) + ".dll");
                        }
                    }
                    else
                        retVal = Path.Combine(fullPath, fileName);
                    break;

                default:
                    throw new Exception("Unsupported project type.");
            }

            return retVal;
        }

        #endregion

        #region Rebuild methods

        /// <summary>
        /// Turns RegisterForComInterop on for Register or off for Unregister in each project
        /// configuration whose name contains the active solution configuration name. It then saves
        /// the project and rebuilds it, so that the build performs or removes the COM registration.
        /// </summary>
        private void VSLangRebuild(Project currentProject, SolutionBuild solutionBuild)
        {
            for(int i = 1; i <= currentProject.ConfigurationManager.Count; i++)
            {
                // Each configuration is fetched for the active platform, so only rows for that
                // platform are changed.
                Configuration configuration = currentProject.ConfigurationManager.Item(i, currentProject.ConfigurationManager.ActiveConfiguration.PlatformName);
                if (IndexOfADXString(configuration.ConfigurationName, solutionBuild.ActiveConfiguration.Name) >= 0)
                {
                    if (mode == ADXMode.Register)
                        configuration.Properties.Item("RegisterForComInterop").Value = true;
                    else if (mode == ADXMode.Unregister)
                        configuration.Properties.Item("RegisterForComInterop").Value = false;
                }
            }

            currentProject.Save(currentProject.FullName);
            // Set just before the build starts, so DoBeforeBuild keeps the pending state instead
            // of clearing it as it does for a user-started build.
            registrationProcessStarted = true;

            Command rebuildProject = null;
            try
            {
                // Commands.Item throws when the command does not exist. The catch then starts a
                // plain BuildProject that does not wait, and rebuildProject stays null, so no
                // second build is started.
                rebuildProject = application.Commands.Item("Build.RebuildSelection", -1);
            }
            catch
            {
                solutionBuild.BuildProject(solutionBuild.ActiveConfiguration.Name, currentProject.UniqueName, false);
            }
            if (rebuildProject != null)
            {
                // Build.RebuildSelection acts on the current selection, which IsEnabled required
                // to be this single project. When the command is unavailable in the current
                // context, a direct build of the project is used instead.
                if (rebuildProject.IsAvailable) application.ExecuteCommand("Build.RebuildSelection", "");
                else solutionBuild.BuildProject(solutionBuild.ActiveConfiguration.Name, currentProject.UniqueName, false);
            }
        }

        /// <summary>
        /// Changes no project settings and only saves and rebuilds. For this kind, register and
        /// unregister differ only in the mode that DoAfterBuild passes to
        /// RegistrationRunner.Execute.
        /// </summary>
        private void ChromeRebuild(Project currentProject, SolutionBuild solutionBuild)
        {
            currentProject.Save(currentProject.FullName);
            registrationProcessStarted = true;

            Command rebuildProject = null;
            try
            {
                rebuildProject = application.Commands.Item("Build.RebuildSelection", -1);
            }
            catch
            {
                solutionBuild.BuildProject(solutionBuild.ActiveConfiguration.Name, currentProject.UniqueName, false);
            }
            if (rebuildProject != null)
            {
                if (rebuildProject.IsAvailable) application.ExecuteCommand("Build.RebuildSelection", "");
                else solutionBuild.BuildProject(solutionBuild.ActiveConfiguration.Name, currentProject.UniqueName, false);
            }
        }

        /// <summary>
        /// Works late-bound on the first configuration whose name contains the active solution
        /// configuration name. It includes the post-build event tool for Register and excludes it
        /// for Unregister, and always includes the pre-link event tool. It then saves the project
        /// and rebuilds that configuration only.
        /// </summary>
        private void VCRebuild(Project currentProject, SolutionBuild solutionBuild)
        {
            Int32 Count = 0;
            Object Tools = null;
            Object Tool = null;

            Object excProj = currentProject.Object;
            Object configurations = excProj.GetType().InvokeMember("Configurations", System.Reflection.BindingFlags.GetProperty, null, excProj, null);
            Int32 count = Convert.ToInt32(configurations.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty, null, configurations, null));
            Object conf;
            string name;
            for (int i = 1; i <= count; i++)
            {
                conf = configurations.GetType().InvokeMember("Item", System.Reflection.BindingFlags.InvokeMethod, null, configurations, new object[] { i });
                name = Convert.ToString(conf.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, conf, null));
                if (IndexOfADXString(name, solutionBuild.ActiveConfiguration.Name) >= 0)
                {
                    Tools = conf.GetType().InvokeMember("Tools", System.Reflection.BindingFlags.GetProperty, null, conf, null);
                    Count = Convert.ToInt32(Tools.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty, null, Tools, null));
                    for (int j = 1; j <= Count; j++)
                    {
                        Tool = Tools.GetType().InvokeMember("Item", System.Reflection.BindingFlags.InvokeMethod, null, Tools, new object[] { j });
                        if (Tool is VCPostBuildEventTool)
                        {
                            if (mode == ADXMode.Register)
                                Tool.GetType().InvokeMember("ExcludedFromBuild", System.Reflection.BindingFlags.SetProperty, null, Tool, new object[] { false });
                            else if (mode == ADXMode.Unregister)
                                Tool.GetType().InvokeMember("ExcludedFromBuild", System.Reflection.BindingFlags.SetProperty, null, Tool, new object[] { true });
                        }
                        else if (Tool is VCPreLinkEventTool)
                        {
                            Tool.GetType().InvokeMember("ExcludedFromBuild", System.Reflection.BindingFlags.SetProperty, null, Tool, new object[] { false });
                        }
                        else if (Tool is VCPostBuildEventTool)
                        {
                            if (mode == ADXMode.Register)
                                Tool.GetType().InvokeMember("ExcludedFromBuild", System.Reflection.BindingFlags.SetProperty, null, Tool, new object[] { false });
                            else if (mode == ADXMode.Unregister)
                                Tool.GetType().InvokeMember("ExcludedFromBuild", System.Reflection.BindingFlags.SetProperty, null, Tool, new object[] { true });
                        }
                        else if (Tool is VCPreLinkEventTool)
                        {
                            Tool.GetType().InvokeMember("ExcludedFromBuild", System.Reflection.BindingFlags.SetProperty, null, Tool, new object[] { false });
                        }
                    }
                    // The save and the flag both come before Rebuild, so DoBeforeBuild sees
                    // registrationProcessStarted as true. The break means only the first matching
                    // configuration is changed.
                    excProj.GetType().InvokeMember("Save", System.Reflection.BindingFlags.InvokeMethod, null, excProj, null);
                    registrationProcessStarted = true;
                    conf.GetType().InvokeMember("Rebuild", System.Reflection.BindingFlags.InvokeMethod, null, conf, null);
                    break;
                }
            }
        }

        /// <summary>
        /// Runs at the start of every build. A build not started by this package clears all pending
        /// state, so a user build never registers anything. For a pending registration it removes
        /// old loader files from the output folder, captures folder and configuration data for
        /// DoAfterBuild, stages the project's Loader files and shows the progress form.
        /// </summary>
        private void DoBeforeBuild(EnvDTE.vsBuildScope scope, EnvDTE.vsBuildAction action)
        {
            if (!this.registrationProcessStarted)
            {
                this.currentProject = null;
                this.mode = ADXMode.Unknown;
                this.primaryOutput = String.Empty;
                if (this.progress != null)
                {
                    this.progress.Dispose();
                    this.progress = null;
                }
            }
            // Reset on every build, so only the first build after a rebuild method counts as the
            // registration build.
            this.registrationProcessStarted = false;
            string[] fileList;
            string dst = String.Empty;
            string src = String.Empty;
            if (!String.IsNullOrEmpty(this.primaryOutput))
            {
                dst = Path.GetDirectoryName(this.primaryOutput);
                if (Directory.Exists(dst))
                {
                    // Matches every file in the output folder whose name starts with "adxloader".
                    // A file that cannot be deleted, for example because it is locked, is skipped.
                    fileList = Directory.GetFiles(dst, "adxloader*");
                    foreach (string file in fileList)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        { }
                    }
                }
            }
            if (this.currentProject != null)
            {
                try
                {
                    // The configuration name is taken now because currentProject is cleared in the
                    // finally block below, before DoAfterBuild runs.
                    this.currentConfigurationName = ((_Solution)((_DTE)this.currentProject.DTE).Solution).SolutionBuild.ActiveConfiguration.Name;
                    switch (this.currentProjectKind)
                    {
                        case ProjectGuids.VB_GUID_STRING:
                        case ProjectGuids.CS_GUID_STRING:
                        case ProjectGuids.VSTO_GUID_STRING:
                            this.currentProjectFolder = Path.GetDirectoryName(this.currentProject.FullName);
                            break;

                        case ProjectGuids.CHROME_GUID_STRING:
                            this.currentProjectFolder = Path.GetDirectoryName(this.currentProject.FullName);
                            // Removing the old output means DoAfterBuild's File.Exists check only
                            // succeeds when this build actually produced the file.
                            if (File.Exists(this.primaryOutput)) File.Delete(this.primaryOutput);
                            break;

                        case ProjectGuids.CPP_GUID_STRING:
                            {
                                Object excProj = this.currentProject.Object;
                                // The C++ project object reports its folder through a late-bound
                                // ProjectDirectory property.
                                this.currentProjectFolder = Convert.ToString(excProj.GetType().InvokeMember("ProjectDirectory", System.Reflection.BindingFlags.GetProperty, null, excProj, null));
                            }
                            break;

                        default:
                            throw new Exception("Unsupported project type.");
                    }
                    // The output name without its extension. For example, "C:\P\bin\Debug\Foo.dll"
                    // gives "Foo".
                    String commonFileName = Path.GetFileNameWithoutExtension(this.primaryOutput);
                    if (Directory.Exists(Path.Combine(this.currentProjectFolder, "Loader")))
                    {
                        fileList = Directory.GetFiles(Path.Combine(this.currentProjectFolder, "Loader"), "adxloader.*.dll");
                  
                        foreach (string file in fileList)
                        {
                            src = Path.GetFileName(file);
                            // "adxloader.Bar.dll" splits into "adxloader", "Bar" and "dll".
                            // Because "Bar" differs from "Foo", it is copied to
                            // "adxloader.Foo.dll" and the original is deleted. If the target
                            // already exists, File.Copy throws, the catch skips it and both files
                            // remain.
                            string[] parts = src.Split('.');
                            if (parts.Length > 2)
                            {
                                if (!NativeMethods.CompareADXStrings(parts[1], commonFileName))
                                {
                                    try
                                    {
                                        File.Copy(file, Path.Combine(Path.GetDirectoryName(file), "adxloader." + commonFileName + ".dll"));
                                        File.Delete(file);
                                    }
                                    catch
                                    { }
                                }
                            }
                        }

                        // dst still holds the output folder computed earlier. Each loader file is
                        // copied there only when no file with that name exists yet.
                        string tempPath = dst;
                        fileList = Directory.GetFiles(Path.Combine(this.currentProjectFolder, "Loader"), "adxloader*");
                        foreach (string file in fileList)
                        {
                            dst = Path.Combine(tempPath, Path.GetFileName(file));
                            if (!File.Exists(dst))
                            {
                                if (!Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath);
                                File.Copy(file, dst);
                            }
                        }
                    }
                    // The bar is advanced once here and once more in DoAfterBuild before
                    // registration runs.
                    this.progress = new ProgressForm();
                    this.progress.ProgressLabel.Text = "The '" + this.currentProject.Name + "' project is being " + (this.mode == ADXMode.Register ? "registered" : "unregistered") + "...";
                    this.progress.Show();
                    this.progress.Progress.Value ++;
                    this.progress.Update();
                }
                catch (Exception err)
                {
                    // Clearing mode and output path makes DoAfterBuild skip registration after a
                    // failed preparation step.
                    this.mode = ADXMode.Unknown;
                    this.primaryOutput = String.Empty;
                    MessageBox.Show(this, err.Message, err.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // Clearing the project means later builds, started without a command, do none
                    // of the preparation above.
                    this.currentProject = null;
                }
            }
        }

        /// <summary>
        /// Runs after every build but acts only when primaryOutput is set. If the built file
        /// exists, the collected mode, kind, configuration and folder are passed to
        /// RegistrationRunner.Execute with the IDE window handle, and a success message is shown. A
        /// missing file raises an error message instead. mode is always reset at the end.
        /// </summary>
        private void DoAfterBuild(EnvDTE.vsBuildScope scope, EnvDTE.vsBuildAction action)
        {
            try
            {
                if (this.primaryOutput != String.Empty)
                {
                    if (File.Exists(this.primaryOutput))
                    {
                        try
                        {
                            if (this.progress != null)
                            {
                                this.progress.Progress.Value++;
                                this.progress.Update();
                            }
                            // Passes the state captured in DoBeforeBuild together with the IDE
                            // main window handle as a 32-bit value.
                            RegistrationRunner.Execute(this.primaryOutput, this.mode, this.currentProjectKind, this.currentConfigurationName, this.currentProjectFolder, this.application.MainWindow.HWnd.ToInt32());
                            if (NativeMethods.CompareADXStrings(this.currentProjectKind, ProjectGuids.CHROME_GUID_STRING))
                            {
                                // For the CHROME_GUID_STRING kind, every DLL in the output folder
                                // is copied into the project's Temp folder, replacing existing
                                // copies. A single failed copy is skipped.
                                string tempPath = Path.Combine(this.currentProjectFolder, "Temp");
                                if (!Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath);
                                if (Directory.Exists(tempPath))
                                {
                                    string     src = Path.GetDirectoryName(this.primaryOutput);
                                    string[] fileList = Directory.GetFiles(src, "*.dll");
                                    for (int i = 0; i < fileList.Length; i++)
                                    {
                                        try
                                        {
                                            File.Copy(fileList[i], Path.Combine(tempPath,  Path.GetFileName(fileList[i])), true);
                                        }
                                        catch
                                        { }
                                    }
                                }
                            }
                            if (this.progress != null)
                            {
                                this.progress.Dispose();
                                this.progress = null;
                            }
                            MessageBox.Show(this, "The ADX project " + (this.mode == ADXMode.Register ? "registration" : "unregistration") + " succeeded.", "ObroVik .NET", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        finally
                        {
                            // Cleared whether the registration succeeds or throws, so the next
                            // build does not repeat it.
                            this.primaryOutput = String.Empty;
                        }
                    }
                    else
                    {
                        // When the file is missing, primaryOutput is not cleared here. The next
                        // DoBeforeBuild clears it, because registrationProcessStarted is false by
                        // then.
                        throw new Exception("The '" + this.primaryOutput + "' assembly doesn't exist in the output directory.");
                    }
                }
            }
            catch (Exception err)
            {
                if (this.progress != null)
                {
                    this.progress.Dispose();
                    this.progress = null;
                }
                MessageBox.Show(this, err.Message, err.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on every path, so the next build starts with no mode until a command sets
                // one again.
                this.mode = ADXMode.Unknown;
            }
        }

        #endregion

        #region IVsInstalledProduct Members

        /// <summary>
        /// The splash bitmap and about-box icon both report the same resource id,
        /// NativeMethods.ADXNameId.
        /// </summary>
        public int IdBmpSplash(out uint pIdBmp)
        {
            pIdBmp = NativeMethods.ADXNameId;
            return VSConstants.S_OK;
        }

        public int ProductDetails(out string pbstrProductDetails)
        {
            // Product details, ID and official name are read from the resource DLL's string table
            // by id. A missing DLL or string gives an empty string.
            pbstrProductDetails = GetString("202");
            return VSConstants.S_OK;
        }

        public int IdIcoLogoForAboutbox(out uint pIdIco)
        {
            pIdIco = NativeMethods.ADXNameId;
            return VSConstants.S_OK;
        }

        public int ProductID(out string pbstrPID)
        {
            pbstrPID = GetString("206");
            return VSConstants.S_OK;
        }

        public int OfficialName(out string pbstrName)
        {
            pbstrName = GetString("201");
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The name must be a decimal integer. Non-numeric text makes Convert throw, the catch
        /// returns false, and no error is shown.
        /// </summary>
        public bool IsIconExists(String name)
        {
            try
            {
                if (hDllModule != IntPtr.Zero)
                {
                    IntPtr hResource = FindResource(hDllModule, new IntPtr(Convert.ToInt32(name)), RT_GROUP_ICON);
                    if (hResource != IntPtr.Zero)
                        return true;
                }
            }
            catch
            { }
            return false;
        }

        public bool IsBitmapExists(String id)
        {
            try
            {
                if (hDllModule != IntPtr.Zero)
                {
                    IntPtr hResource = FindResource(hDllModule, new IntPtr(Convert.ToInt32(id)), RT_BITMAP);
                    if (hResource != IntPtr.Zero)
                        return true;
                }
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Win32 string tables store strings in blocks of 16. Each entry is a 16-bit length
        /// followed by that many UTF-16 characters, and the block id is id / 16 + 1. For id 35,
        /// that is block 3, slot 3: slots 0 to 2 are stepped over, 2 + 2 × length bytes each. It
        /// returns true only when slot 3 has a non-zero length.
        /// </summary>
        public bool IsStringExists(String id)
        {
            try
            {
                if (hDllModule != IntPtr.Zero)
                {
                    Int32 nID = Convert.ToInt32(id);
                    int idQuot = nID / 16;
                    int idRem = nID % 16;
                    IntPtr hResource = FindResource(hDllModule, new IntPtr(idQuot + 1), RT_STRING);
                    if (hResource != IntPtr.Zero)
                    {
                        IntPtr hGlobal = LoadResource(hDllModule, hResource);
                        int nSize;
                        bool bFound = false;
                        IntPtr pMemory = hGlobal;
                        for (int i = 0; i < 16; i++)
                        {
                            if (Marshal.ReadInt16(pMemory) > 0)
                            {
                                nSize = Marshal.ReadInt16(pMemory);
                                if (i == idRem)
                                {
                                    bFound = true;
                                    break;
                                }
                                else
                                    pMemory = new IntPtr(pMemory.ToInt32() + nSize * 2 + 2);
                            }
                            else
                                pMemory = new IntPtr(pMemory.ToInt32() + 2);
                        }
                        FreeResource(hGlobal);
                        return bFound;
                    }
                }
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Integer resource ids come back as decimal text, for example id 101 gives "101". The
        /// result is null when no DLL is loaded or the enumeration fails.
        /// </summary>
        public System.Array GetIconNames()
        {
            try
            {
                objectList.Clear();
                if (hDllModule != IntPtr.Zero)
                {
                    EnumResourceNames(hDllModule, RT_GROUP_ICON, new EnumResNameProc(AddResourceName), IntPtr.Zero);
                    return objectList.ToArray();
                }
            }
            catch (Exception err)
            {
                NativeMethods.DoError(this, err);
            }
            return null;
        }

        public System.Array GetBitmapNames()
        {
            try
            {
                objectList.Clear();
                if (hDllModule != IntPtr.Zero)
                {
                    EnumResourceNames(hDllModule, RT_BITMAP, new EnumResNameProc(AddResourceName), IntPtr.Zero);
                    return objectList.ToArray();
                }
            }
            catch (Exception err)
            {
                NativeMethods.DoError(this, err);
            }
            return null;
        }

        /// <summary>
        /// Enumerates string-table blocks. AddStringName expands each block into the ids of its
        /// non-empty slots.
        /// </summary>
        public System.Array GetStringNames()
        {
            try
            {
                objectList.Clear();
                if (hDllModule != IntPtr.Zero)
                {
                    EnumResourceNames(hDllModule, RT_STRING, new EnumResNameProc(AddStringName), IntPtr.Zero);
                    return objectList.ToArray();
                }
            }
            catch (Exception err)
            {
                NativeMethods.DoError(this, err);
            }
            return null;
        }

        /// <summary>
        /// Loads a group icon by integer id. A zero handle becomes a Win32Exception built from the
        /// last error, which the catch reports before returning null.
        /// </summary>
        public System.Drawing.Icon GetIcon(String id)
        {
            try
            {
                if (hDllModule != IntPtr.Zero)
                {
                    IntPtr nResult = LoadIcon(hDllModule, new IntPtr(Convert.ToInt32(id)));
                    if (nResult == IntPtr.Zero)
                        throw (new Win32Exception());
                    return Icon.FromHandle(nResult);
                }
            }
            catch (Exception err)
            {
                NativeMethods.DoError(this, err);
            }
            return null;
        }

        /// <summary>
        /// Loads a bitmap by integer id and wraps it with Bitmap.FromHbitmap. A zero handle is
        /// reported through NativeMethods.DoError, and the method returns null.
        /// </summary>
        public System.Drawing.Bitmap GetBitmap(String id)
        {
            try
            {
                if (hDllModule != IntPtr.Zero)
                {
                    IntPtr nResult = LoadBitmap(hDllModule, new IntPtr(Convert.ToInt32(id)));
                    if (nResult == IntPtr.Zero)
                        throw (new Win32Exception());
                    return Bitmap.FromHbitmap(nResult);
                }
            }
            catch (Exception err)
            {
                NativeMethods.DoError(this, err);
            }
            return null;
        }

        /// <summary>
        /// Uses the same block walk as IsStringExists but returns the text. Id 35 gives slot 3 of
        /// block 3, decoded as UTF-16. A missing block throws Win32Exception, which is reported
        /// before returning an empty string. An empty target slot also returns an empty string.
        /// </summary>
        public String GetString(String id)
        {
            try
            {
                if (hDllModule != IntPtr.Zero)
                {
                    Int32 nID = Convert.ToInt32(id);
                    int idQuot = nID / 16;
                    int idRem = nID % 16;
                    IntPtr hResource = FindResource(hDllModule, new IntPtr(idQuot + 1), RT_STRING);
                    if (hResource != IntPtr.Zero)
                    {
                        IntPtr hGlobal = LoadResource(hDllModule, hResource);
                        int nSize;
                        String result = String.Empty;
                        IntPtr pMemory = hGlobal;
                        for (int i = 0; i < 16; i++)
                        {
                            if (Marshal.ReadInt16(pMemory) > 0)
                            {
                                nSize = Marshal.ReadInt16(pMemory);
                                // The pointer moves past the length prefix first, so at the target
                                // slot it points straight at the characters.
                                pMemory = new IntPtr(pMemory.ToInt32() + 2);
                                if (i == idRem)
                                {
                                    // Length counts UTF-16 characters, so the byte buffer is twice
                                    // as long. For example, 5 characters need 10 bytes.
                                    Byte[] Buffer = new Byte[nSize * 2];
                                    Marshal.Copy(pMemory, Buffer, 0, Buffer.Length);
                                    result = Encoding.Unicode.GetString(Buffer, 0, Buffer.Length);
                                    break;
                                }
                                else
                                    pMemory = new IntPtr(pMemory.ToInt32() + nSize * 2);
                            }
                            else
                                pMemory = new IntPtr(pMemory.ToInt32() + 2);
                        }
                        FreeResource(hGlobal);
                        return result;
                    }
                    else
                        throw (new Win32Exception());
                }
            }
            catch (Exception err)
            {
                NativeMethods.DoError(this, err);
            }
            return String.Empty;
        }

        #endregion

        #region Resources Enumeraters
        /// <summary>
        /// Records each name as text and returns true so enumeration goes on to the next resource.
        /// </summary>
        private bool AddResourceName(IntPtr hModule, IntPtr pType, IntPtr pName, IntPtr param)
        {
            objectList.Add(pName.ToString());
            return true;
        }

        /// <summary>
        /// pName is a string-table block id. Each non-empty slot gives the id (block − 1) × 16 +
        /// slot, so block 3, slot 2 gives 34. A failure returns false, which stops the enumeration.
        /// </summary>
        private bool AddStringName(IntPtr hModule, IntPtr pType, IntPtr pName, IntPtr param)
        {
            try
            {
                if (hDllModule != IntPtr.Zero)
                {
                    IntPtr hResource = FindResource(hDllModule, pName, RT_STRING);
                    if (hResource != IntPtr.Zero)
                    {
                        IntPtr hGlobal = LoadResource(hDllModule, hResource);
                        int nSize;
                        IntPtr pMemory = hGlobal;
                        for (int i = 0; i < 16; i++)
                        {
                            if (Marshal.ReadInt16(pMemory) > 0)
                            {
                                nSize = Marshal.ReadInt16(pMemory);
                                objectList.Add((((pName.ToInt32() - 1) * 16) + i).ToString());
                                pMemory = new IntPtr(pMemory.ToInt32() + nSize * 2 + 2);
                            }
                            else
                                pMemory = new IntPtr(pMemory.ToInt32() + 2);
                        }
                        FreeResource(hGlobal);
                        return true;
                    }
                }
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Returns the raw bitmap handle, so the caller owns it. A failure is reported and returns
        /// IntPtr.Zero.
        /// </summary>
        private IntPtr GetHBitmap(String id)
        {
            try
            {
                if (hDllModule != IntPtr.Zero)
                {
                    IntPtr nResult = LoadBitmap(hDllModule, new IntPtr(Convert.ToInt32(id)));
                    if (nResult == IntPtr.Zero)
                        throw (new Win32Exception());
                    return nResult;
                }
            }
            catch (Exception err)
            {
                NativeMethods.DoError(this, err);
            }
            return IntPtr.Zero;
        }
        #endregion

        #region RegistrationAttribute classes implementation
        /// <summary>
        /// Registry root used by RegPkgContext for creating and removing keys and values during
        /// package registration.
        /// </summary>
        private abstract class Hive
        {
            public abstract string Root { get; }
            public abstract bool UseMsi { get; }
            public abstract Key CreateKey(string name);
            public abstract void RemoveKey(string name);
            public abstract void RemoveValue(string name, string valuename);
        }

        /// <summary>
        /// Opens or creates regRoot under LocalMachine in the constructor. Close must be called
        /// afterwards, and both registration methods do so in a finally block.
        /// </summary>
        private sealed class RegHive : Hive
        {
            ADXRegistry root;
            string regRoot;

            public RegHive(string regRoot)
            {
                this.regRoot = regRoot;
                this.root = ADXRegistry.LocalMachine.CreateKey(regRoot);
            }

            public override string Root
            {
                get { return regRoot; }
            }

            public override bool UseMsi
            {
                get { return false; }
            }

            public void Close()
            {
                this.root.CurrentKey.Close();
            }

            public override Key CreateKey(string name)
            {
                return new RegKey(ADXRegistry.CreateSubKey(this.root, name));
            }

            /// <summary>
            /// Opens the key read-only just to test that it exists, closes that handle, then
            /// deletes the whole subtree from the root. A missing key is left alone.
            /// </summary>
            public override void RemoveKey(string name)
            {
                using (ADXRegistry key = ADXRegistry.OpenSubKey(this.root, name, false))
                {
                    if(key.CurrentKey != null)
                    {
                        key.CurrentKey.Close();
                        this.root.CurrentKey.DeleteSubKeyTree(name);
                    }
                }
            }

            /// <summary>
            /// Passing false to DeleteValue means a missing value raises no exception.
            /// </summary>
            public override void RemoveValue(string name, string valuename)
            {
                using (ADXRegistry key = ADXRegistry.OpenSubKey(this.root, name, true))
                {
                    if(key.CurrentKey != null)
                    {
                        key.CurrentKey.DeleteValue(valuename, false);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps one open registry key for the registration attributes. Subkeys are created
        /// relative to it.
        /// </summary>
        private sealed class RegKey : Key
        {
            ADXRegistry key;

            internal RegKey(ADXRegistry key)
            {
                this.key = key;
            }

            public override void Close()
            {
                this.key.CurrentKey.Close();
            }

            public override Key CreateSubkey(string name)
            {
                return new RegKey(ADXRegistry.CreateSubKey(this.key, name));
            }

            /// <summary>
            /// A short is widened to int before writing. For example, (short)5 is stored as the int
            /// 5.
            /// </summary>
            public override void SetValue(string valueName, object value)
            {
                if (value is short)
                {
                    // VSRegistry doesn't support "short" type
                    value = (int)(short)value;
                }
                this.key.CurrentKey.SetValue(valueName, value);
            }
        }

        /// <summary>
        /// Registration context handed to the attributes' Register and Unregister methods. Path
        /// values are computed lazily from componentType and cached, and key operations are passed
        /// through to the hive.
        /// </summary>
        private sealed class RegPkgContext : ADXRegistrationContext
        {
            private Hive hive;
            private Type componentType = null;
            private string componentPath = string.Empty;
            private string inprocServerPath = string.Empty;
            private string codeBase = string.Empty;
            private RegistrationMethod registrationMethod = RegistrationMethod.Default;
            private TextWriter log = null;
            private string componentShortName = string.Empty;

            internal RegPkgContext(Hive hive, RegistrationMethod registraterUsing)
            {
                this.hive = hive;
                this.registrationMethod = registraterUsing;
            }

            public override string ComponentPath
            {
                get
                {
                    if (this.componentPath == string.Empty && this.componentType != null)
                    {
                        string value = this.componentType.Assembly.CodeBase;
                        Uri componentCodebase = new Uri(value);
                        value = componentCodebase.LocalPath;
                        value = System.IO.Path.GetDirectoryName(value);
                        this.componentPath = EscapePath(value);
                    }
                    return this.componentPath;
                }
            }

            public override Type ComponentType
            {
                get { return this.componentType; }
            }

            /// <summary>
            /// Points at mscoree.dll in the Windows system folder. It is computed on first use and
            /// then cached.
            /// </summary>
            public override string InprocServerPath
            {
                get
                {
                    if (this.inprocServerPath == string.Empty)
                    {
                        this.inprocServerPath = EscapePath(System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.System), "mscoree.dll"));
                    }
                    return this.inprocServerPath;
                }
            }

            /// <summary>
            /// The full local path of the component assembly. It is empty until SetType has
            /// supplied a type.
            /// </summary>
            public override string CodeBase
            {
                get
                {
                    if (this.codeBase == string.Empty && this.componentType != null)
                    {
                        Uri value = new Uri(componentType.Assembly.CodeBase);
                        this.codeBase = EscapePath(value.LocalPath);
                    }
                    return this.codeBase;
                }
            }

            public override RegistrationMethod RegistrationMethod
            {
                get { return registrationMethod; }
            }

            /// <summary>
            /// Created on first use as an in-memory writer that uses the current UI culture.
            /// </summary>
            public override TextWriter Log
            {
                get
                {
                    if (this.log == null)
                    {
                        this.log = new StringWriter(CultureInfo.CurrentUICulture);
                    }
                    return this.log;
                }
            }

            public override Key CreateKey(string name)
            {
                return this.hive.CreateKey(name);
            }

            public override void RemoveKey(string name)
            {
                this.hive.RemoveKey(name);
            }
 
            public override void RemoveValue(string name, string valuename)
            {
                this.hive.RemoveValue(name, valuename);
            }

            /// <summary>
            /// Paths are returned unchanged, with no escaping.
            /// </summary>
            public override string EscapePath(string path)
            {
                return path;
            }

            /// <summary>
            /// Must be called before the attributes register, because the path properties depend on
            /// componentType.
            /// </summary>
            internal void SetType(Type t, string shortName)
            {
                this.componentType = t;
                this.componentPath = string.Empty;
                this.componentShortName = shortName;
            }

            public override string ComponentShortName
            {
                get { return componentShortName; }
            }
        }
        #endregion

        /// <summary>
        /// Called through COM registration with the package type. It collects the six ADX
        /// attributes and reads the "VS2005" and "VS2008" flags from the installed-product key. For
        /// each flag equal to 1, it registers under root plus "\8.0" or "\9.0". With both flags 0,
        /// nothing is written.
        /// </summary>
        [ComRegisterFunction]
        public static void PackageRegister(Type t)
        {
            string root = string.Empty;
            ADXRegisterLoadKeyAttribute LoadKeyAttr = null;
            ADXProvideMenuResourceAttribute MenuAttr = null;
            ADXPackageRegistrationAttribute PkgAttr = null;
            ADXRegisterAutoLoadAttribute AutoAttr = null;
            ADXInstalledProductRegistrationAttribute IPAttr = null;

            foreach (object attr in t.GetCustomAttributes(true))
            {
                if (attr is ADXInstalledProductRegistrationAttribute)
                {
                    IPAttr = attr as ADXInstalledProductRegistrationAttribute;
                }
                else if (attr is ADXRegisterLoadKeyAttribute)
                {
                    LoadKeyAttr = attr as ADXRegisterLoadKeyAttribute;
                }
                else if (attr is ADXDefaultRegistryRootAttribute)
                {
                    root = ((ADXDefaultRegistryRootAttribute)attr).Root;
                }
                else if (attr is ADXPackageRegistrationAttribute)
                {
                    PkgAttr = attr as ADXPackageRegistrationAttribute;
                }
                else if (attr is ADXProvideMenuResourceAttribute)
                {
                    MenuAttr = attr as ADXProvideMenuResourceAttribute;
                }
                else if (attr is ADXRegisterAutoLoadAttribute)
                {
                    AutoAttr = attr as ADXRegisterAutoLoadAttribute;
                }
            }

            if (root != String.Empty &&  PkgAttr != null && IPAttr != null && LoadKeyAttr != null && MenuAttr != null && AutoAttr != null)
            {
                bool vs2005installed = false;
                bool vs2008installed = false;
                // CreateKey creates the installed-product key when it is missing. A missing value
                // reads as the default 0, which counts as not installed.
                using (ADXRegistry key = ADXRegistry.LocalMachine.CreateKey(@"SOFTWARE\ObroVik\InstalledProducts\ObroVik 2009 .NET for Internet Explorer\"))
                {
                    if (key.CurrentKey != null)
                    {
                        vs2005installed = ((int)key.CurrentKey.GetValue("VS2005", 0) == 1);
                        vs2008installed = ((int)key.CurrentKey.GetValue("VS2008", 0) == 1);
                    }
                }

                if (vs2005installed)
                {
                    RegHive hive = null;
                    try
                    {
                        hive = new RegHive(root + @"\8.0");
                        RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
                        context.SetType(t, "ObroVik 2009 .NET for Internet Explorer");

                        // Each attribute writes its own entries through the same context, in this
                        // order: package, installed product, load key, menu, auto-load.
                        PkgAttr.Register(context);
                        IPAttr.Register(context);
                        LoadKeyAttr.Register(context);
                        MenuAttr.Register(context);
                        AutoAttr.Register(context);
                    }
                    finally
                    {
                        // The hive is closed even when an attribute throws. The exception still
                        // propagates to the registration caller.
                        if (hive != null) hive.Close();
                    }
                }

                if (vs2008installed)
                {
                    RegHive hive = null;
                    try
                    {
                        hive = new RegHive(root + @"\9.0");
                        RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
                        context.SetType(t, "ObroVik 2009 .NET for Internet Explorer");

                        PkgAttr.Register(context);
                        IPAttr.Register(context);
                        LoadKeyAttr.Register(context);
                        MenuAttr.Register(context);
                        AutoAttr.Register(context);
                    }
                    finally
                    {
                        if (hive != null) hive.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors PackageRegister with the same attribute check and the same flags. It calls
        /// Unregister on the attributes in the same order, under each flagged root.
        /// </summary>
        [ComUnregisterFunction]
        public static void PackageUnregister(Type t)
        {
            string root = string.Empty;
            ADXRegisterLoadKeyAttribute LoadKeyAttr = null;
            ADXProvideMenuResourceAttribute MenuAttr = null;
            ADXPackageRegistrationAttribute PkgAttr = null;
            ADXRegisterAutoLoadAttribute AutoAttr = null;
            ADXInstalledProductRegistrationAttribute IPAttr = null;

            foreach (object attr in t.GetCustomAttributes(true))
            {
                if (attr is ADXInstalledProductRegistrationAttribute)
                {
                    IPAttr = attr as ADXInstalledProductRegistrationAttribute;
                }
                else if (attr is ADXRegisterLoadKeyAttribute)
                {
                    LoadKeyAttr = attr as ADXRegisterLoadKeyAttribute;
                }
                else if (attr is ADXDefaultRegistryRootAttribute)
                {
                    root = ((ADXDefaultRegistryRootAttribute)attr).Root;
                }
                else if (attr is ADXPackageRegistrationAttribute)
                {
                    PkgAttr = attr as ADXPackageRegistrationAttribute;
                }
                else if (attr is ADXProvideMenuResourceAttribute)
                {
                    MenuAttr = attr as ADXProvideMenuResourceAttribute;
                }
                else if (attr is ADXRegisterAutoLoadAttribute)
                {
                    AutoAttr = attr as ADXRegisterAutoLoadAttribute;
                }
            }

            if (root != String.Empty && PkgAttr != null && IPAttr != null && LoadKeyAttr != null && MenuAttr != null && AutoAttr != null)
            {
                bool vs2005installed = false;
                bool vs2008installed = false;
                using (ADXRegistry key = ADXRegistry.LocalMachine.CreateKey(@"SOFTWARE\ObroVik\InstalledProducts\ObroVik 2009 .NET for Internet Explorer\"))
                {
                    if (key.CurrentKey != null)
                    {
                        vs2005installed = ((int)key.CurrentKey.GetValue("VS2005", 0) == 1);
                        vs2008installed = ((int)key.CurrentKey.GetValue("VS2008", 0) == 1);
                    }
                }
                if (vs2005installed)
                {
                    RegHive hive = null;
                    try
                    {
                        hive = new RegHive(root + @"\8.0");

                        RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
                        context.SetType(t, "ObroVik 2009 .NET for Internet Explorer");

                        PkgAttr.Unregister(context);
                        IPAttr.Unregister(context);
                        LoadKeyAttr.Unregister(context);
                        MenuAttr.Unregister(context);
                        AutoAttr.Unregister(context);

                    }
                    finally
                    {
                        // The root key is closed even when an Unregister call fails.
                        if (hive != null) hive.Close();
                    }
                }


                if (vs2008installed)
                {
                    RegHive hive = null;
                    try
                    {
                        hive = new RegHive(root + @"\9.0");
                        RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
                        context.SetType(t, "ObroVik 2009 .NET for Internet Explorer");

                        PkgAttr.Unregister(context);
                        IPAttr.Unregister(context);
                        LoadKeyAttr.Unregister(context);
                        MenuAttr.Unregister(context);
                        AutoAttr.Unregister(context);

                    }
                    finally
                    {
                        if (hive != null) hive.Close();
                    }
                }
            }
        }
    }
}
