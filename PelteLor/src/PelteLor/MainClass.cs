/*
 * Command-line install helper with a Windows Forms entry point: Main reads a verb from args[0],
 * then an install root and two flags. "Install" records the flags in the registry, extracts two
 * embedded resources into the root's Bin folder, runs the extracted executable to produce
 * ObroVik.IE.dll and to rewrite each listed source file in place, and deletes the temporary files
 * afterwards. "Uninstall" calls InstallWorkflow.BeforeUninstall, then removes product registry
 * values and keys under local machine and current user, deleting a parent key only when it has no
 * subkeys left. Errors are shown in a message box.
 */
using System;
using System.Windows.Forms;
using System.IO;
using OBDELIXRegistry = ObroVik.RegAddin.ADXRegistry;

namespace PelteLor
{
    /// <summary>
    /// The form has only designer setup, and Main never creates or shows it.
    /// </summary>
    public class MainClass : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;        
        public MainClass()
        {
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Name = "MainClass";
            this.Text = "Form1";
        }
        #endregion

        [STAThread]
        static int Main(string[] args)
        {
            // Declared outside the switch so the finally block can read target; if an exception
            // occurs before it is assigned, it stays empty.
            string target = string.Empty;
            string programFiles = string.Empty;
            try
            {    
                // A missing args[0] throws IndexOutOfRangeException, which the outer catch turns
                // into exit code 1; any verb other than the two cases falls through and returns 0.
                switch(args[0])
                {
                    case "Install":
                        try
                        {
                            // Double quotes are removed from each argument: an args[1] of "C:\App"
                            // in quotes gives programFiles C:\App and target C:\App\Bin.
                            programFiles = args[1].Replace("\"", string.Empty);
                            target = Path.Combine(args[1].Replace("\"", string.Empty), "Bin");
                            args[2] = args[2].Replace("\"", string.Empty);
                            args[3] = args[3].Replace("\"", string.Empty);
                            // A flag is written as the value 1 only when it matches "1"; otherwise
                            // no value is written for it.
                            using (OBDELIXRegistry products = OBDELIXRegistry.LocalMachine.CreateKey(@"SOFTWARE\ObroVik\InstalledProducts\ObroVik 2009 .NET for Internet Explorer\"))
                            {
                                if (products.CurrentKey != null)
                                {
                                    if (InstallWorkflow.CompareOBDELIXStrings(args[2], "1")) products.CurrentKey.SetValue("VS2005", 1);
                                    if (InstallWorkflow.CompareOBDELIXStrings(args[3], "1")) products.CurrentKey.SetValue("VS2008", 1);
                                }
                            }                            
                            
                            // Both resources are written into Bin, and the check below stops the
                            // install before the executable is run if it was not produced.
                            InstallWorkflow.ExtractResource("PelteLor.encryptexe", "encrypt", Path.Combine(target, "extract.exe"));
                            InstallWorkflow.ExtractResource("PelteLor.adxie", "ie", Path.Combine(target, "adxie.crypt"));
                            
                            if (!File.Exists(Path.Combine(target, "extract.exe")))
                                throw new ApplicationException("The extract.exe file doesn't exist in the target directory.");

                            string cryptFile = Path.Combine(target, "adxie.crypt");
                            string ieAssembly = Path.Combine(target, "ObroVik.IE.dll");
                            // extract.exe receives the crypt file as input and ObroVik.IE.dll as
                            // output, each quoted so a path with spaces stays one argument.
                            if (File.Exists(cryptFile))
                                InstallWorkflow.ProcessFile("\"" + Path.Combine(target, "extract.exe") + "\"", "\"" + cryptFile + "\" \"" + ieAssembly + "\"");
                            else throw new ApplicationException("The adxie.crypt file doesn't exist in the target directory.");

                            // Runs only after ObroVik.IE.dll has been produced, and receives the
                            // unquoted root and both flags.
                            InstallWorkflow.AfterInstall(programFiles, args[2], args[3]);
                            
                            string srcADXIE = Path.Combine(programFiles, @"Sources\ADXIE");
                            // Each listed name under Sources\ADXIE is passed as both input and
                            // output, so extract.exe rewrites the file in place; the loop must
                            // stay inside the try because the finally block deletes extract.exe.
                            for (int i = 0; i < InstallWorkflow.obdelixSourceFiles.Length; i++)
                            {
                                string fullFilePath = Path.Combine(srcADXIE, InstallWorkflow.obdelixSourceFiles[i]);
                                InstallWorkflow.ProcessFile("\"" + Path.Combine(target, "extract.exe") + "\"", "\"" + fullFilePath + "\" \"" + fullFilePath + "\"");
                            }
                        }
                        finally
                        {
                            // Runs whether the install succeeded or failed; an exception from the
                            // try still reaches the outer catch afterwards, giving exit code 1.
                            if (File.Exists(Path.Combine(target, "adxie.crypt"))) File.Delete(Path.Combine(target, "adxie.crypt"));
                            if (File.Exists(Path.Combine(target, "extract.exe"))) File.Delete(Path.Combine(target, "extract.exe"));
                        }
                        break;
                        
                    case "Uninstall":
                        try
                        {
                            programFiles = args[1].Replace("\"", string.Empty);
                            target = Path.Combine(args[1].Replace("\"", string.Empty), "Bin");
                            args[2] = args[2].Replace("\"", string.Empty);
                            // Uninstall also strips '#' from both flags, which Install does not.
                            args[2] = args[2].Replace("#", string.Empty);
                            args[3] = args[3].Replace("\"", string.Empty);
                            args[3] = args[3].Replace("#", string.Empty);                            
                            // Called before any registry cleanup, while the product's keys still
                            // exist.
                            InstallWorkflow.BeforeUninstall(programFiles, args[2], args[3]);

                            // Starts true, so an absent or unopenable key counts as empty and
                            // removal of its entry is still attempted.
                            bool emptyKey = true;
                            using (OBDELIXRegistry productReg = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\ObroVik\InstalledProducts\ObroVik 2009 .NET for Internet Explorer", true))
                            {
                                if (productReg.CurrentKey != null)
                                {
                                    productReg.CurrentKey.DeleteValue("VS2005", false);
                                    productReg.CurrentKey.DeleteValue("VS2008", false);
                                    
                                    // Only subkeys keep the product key alive; other values left
                                    // in it are not counted.
                                    if (productReg.CurrentKey.SubKeyCount > 0) emptyKey = false;
                                }
                            }

                            if (emptyKey)
                            {
                                using (OBDELIXRegistry productReg = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\ObroVik\InstalledProducts\", true))
                                {
                                    if (productReg.CurrentKey != null)
                                    {
                                        // The false argument makes a missing subkey not an error.
                                        productReg.CurrentKey.DeleteSubKey("ObroVik 2009 .NET for Internet Explorer", false);
                                    }
                                }
                            }

                            emptyKey = true;
                            // If another product's subkey remains under InstalledProducts,
                            // SubKeyCount is 1 and the local-machine SOFTWARE\ObroVik tree is
                            // kept; at 0 the whole tree is removed.
                            using (OBDELIXRegistry productReg = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE\ObroVik\InstalledProducts\", false))
                            {
                                if (productReg.CurrentKey != null)
                                {
                                    if (productReg.CurrentKey.SubKeyCount > 0) emptyKey = false;
                                }
                            }

                            if (emptyKey)
                            {
                                using (OBDELIXRegistry parentReg = OBDELIXRegistry.LocalMachine.OpenKey(@"SOFTWARE", true))
                                {
                                    if (parentReg.CurrentKey != null)
                                    {
                                        try
                                        {
                                            // Any failure here is swallowed so that the
                                            // current-user cleanup below still runs.
                                            parentReg.CurrentKey.DeleteSubKeyTree("ObroVik");
                                        }
                                        catch { }
                                    }
                                }
                            }

                            emptyKey = true;
                            // Same pattern for the current user: drop this product's settings
                            // subkey, then remove User Settings only if it has no other subkeys.
                            using (OBDELIXRegistry userReg = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\ObroVik\User Settings", true))
                            {
                                if (userReg.CurrentKey != null)
                                {
                                    userReg.CurrentKey.DeleteSubKey("ObroVik 2009 for Internet Explorer", false);
                                    
                                    if (userReg.CurrentKey.SubKeyCount > 0) emptyKey = false;
                                }
                            }

                            if (emptyKey)
                            {
                                using (OBDELIXRegistry userReg = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\ObroVik", true))
                                {
                                    if (userReg.CurrentKey != null)
                                    {
                                        userReg.CurrentKey.DeleteSubKey("User Settings", false);
                                    }
                                }
                            }

                            emptyKey = true;
                            using (OBDELIXRegistry userReg = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE\ObroVik", true))
                            {
                                if (userReg.CurrentKey != null)
                                {
                                    // Finally, the current-user SOFTWARE\ObroVik key is removed
                                    // once this subkey is gone and no other subkey remains.
                                    userReg.CurrentKey.DeleteSubKey("OBDELIX IE NET 2009 Premium", false);
                                    if (userReg.CurrentKey.SubKeyCount > 0) emptyKey = false;
                                }
                            }

                            if (emptyKey)
                            {
                                using (OBDELIXRegistry parentReg = OBDELIXRegistry.CurrentUser.OpenKey(@"SOFTWARE", true))
                                {
                                    if (parentReg.CurrentKey != null)
                                    {
                                        parentReg.CurrentKey.DeleteSubKey("ObroVik", false);
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Uninstall errors are shown here and not rethrown, so Main still
                            // returns 0 after a failed uninstall.
                            MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }                        
                        break;
                }
            }
            catch(System.Exception ex)
            {
                // Reports argument errors and Install failures, with the exception's source as the
                // caption.
                MessageBox.Show(ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }
            return 0;
        }
    }
}
