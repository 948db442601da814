/*
 * Helpers for the add-in wizard: saving everything open in the development environment, producing
 * an MSBuild project template for one of two version strings, reading a DLL into memory through a
 * temporary copy, and patching a setup-project text file so that it ships the MSHTML interop
 * assembly. AddMSHTMLLib is the only caller of LoadFile shown; it picks the DLL from the interop
 * list, loads it from bytes to read its identity, and then writes two new blocks into the project
 * text. SaveSolution relies on the shared `application` automation object.
 */
#region Using directives
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using EnvDTE;
using VSLangProj;
using ObroVik.RegAddin;
using System.Runtime.InteropServices;
#endregion

namespace ObroVik.IE.Wizard
{
    public partial class ADXIEWizard : IDTWizard, IWin32Window
    {
        /// <summary>
        /// Runs "File.SaveAll" through the automation object, but only when that command exists and
        /// is enabled; otherwise nothing happens.
        /// </summary>
        private void SaveSolution()
        {
            Command cmd = null;

            // Commands.Item throws when the name is unknown, so the error is swallowed and cmd
            // stays null, which the check below treats as "skip".
            try
            {
                cmd = application.Commands.Item("File.SaveAll", -1);
            }
            catch { }

            if (cmd != null && cmd.IsAvailable)
            {
                application.ExecuteCommand("File.SaveAll", "");
            }
        }


        /// <summary>
        /// Returns the project XML for version "8.0" or "9.0" and an empty string for any other
        /// version, so callers must handle empty. Lines are separated by '^' instead of real
        /// newlines, and %PROJECTNAME% is left unreplaced here.
        /// </summary>
        private string GetChromeTemplate(string version)
        {
            string strText = string.Empty;

            if (NativeMethods.CompareADXStrings(version, "8.0"))
            {
                strText += "<Project DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">^" +
                    "  <PropertyGroup>^" +
                    "    <RootNamespace>%PROJECTNAME%</RootNamespace>^" +
                    "    <OutputType>library</OutputType>^" +
                    "    <AssemblyName>%PROJECTNAME%</AssemblyName>^" +
                    "    <AllowGlobals>False</AllowGlobals>^" +
                    "    <AllowLegacyOutParams>False</AllowLegacyOutParams>^" +
                    "    <AllowLegacyCreate>False</AllowLegacyCreate>^" +
                    "    <Configuration Condition=\"'$(Configuration)' == ''\">Release</Configuration>^" +
                    "  </PropertyGroup>^" +
                    "  <PropertyGroup Condition=\" '$(Configuration)' == 'Debug' \">^" +
                    "    <DefineConstants>DEBUG;TRACE;</DefineConstants>^" +
                    "    <OutputPath>.\\bin\\Debug</OutputPath>^" +
                    "    <GeneratePDB>True</GeneratePDB>^" +
                    "    <GenerateMDB>True</GenerateMDB>^" +
                    "  </PropertyGroup>^" +
                    "  <PropertyGroup Condition=\" '$(Configuration)' == 'Release' \">^" +
                    "    <OutputPath>.\\bin\\Release</OutputPath>^" +
                    "    <EnableAsserts>False</EnableAsserts>^" +
                    "  </PropertyGroup>^" +
                    "  <Import Project=\"$(MSBuildExtensionsPath)\\RemObjects Software\\Oxygene\\RemObjects.Oxygene.targets\" />^" +
                    "  <ItemGroup>^" +
                    "    <Reference Include=\"mscorlib\">^" +
                    "      <HintPath>$(Framework)\\mscorlib.dll</HintPath>^" +
                    "    </Reference>^" +
                    "    <Reference Include=\"System\">^" +
                    "      <HintPath>$(Framework)\\System.dll</HintPath>^" +
                    "    </Reference>^" +
                    "    <Reference Include=\"System.Data\">^" +
                    "      <HintPath>$(Framework)\\System.Data.dll</HintPath>^" +
                    "    </Reference>^" +
                    "    <Reference Include=\"System.Xml\">^" +
                    "      <HintPath>$(Framework)\\System.Xml.dll</HintPath>^" +
                    "    </Reference>^" +
                    "    <Reference Include=\"System.Windows.Forms\">^" +
                    "      <HintPath>$(Framework)\\System.Windows.Forms.dll</HintPath>^" +
                    "    </Reference>^" +
                    "  </ItemGroup>^" +
                    "  <ItemGroup />^" +
                    "</Project>^";
            } else if (NativeMethods.CompareADXStrings(version, "9.0"))
            {
                // Same body as the "8.0" template except for the ToolsVersion="3.5" attribute on
                // the root element.
                strText += "<Project DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" ToolsVersion=\"3.5\">^" +
                    "  <PropertyGroup>^" +
                    "    <RootNamespace>%PROJECTNAME%</RootNamespace>^" +
                    "    <OutputType>library</OutputType>^" +
                    "    <AssemblyName>%PROJECTNAME%</AssemblyName>^" +
                    "    <AllowGlobals>False</AllowGlobals>^" +
                    "    <AllowLegacyOutParams>False</AllowLegacyOutParams>^" +
                    "    <AllowLegacyCreate>False</AllowLegacyCreate>^" +
                    "    <Configuration Condition=\"'$(Configuration)' == ''\">Release</Configuration>^" +
                    "  </PropertyGroup>^" +
                    "  <PropertyGroup Condition=\" '$(Configuration)' == 'Debug' \">^" +
                    "    <DefineConstants>DEBUG;TRACE;</DefineConstants>^" +
                    "    <OutputPath>.\\bin\\Debug</OutputPath>^" +
                    "    <GeneratePDB>True</GeneratePDB>^" +
                    "    <GenerateMDB>True</GenerateMDB>^" +
                    "  </PropertyGroup>^" +
                    "  <PropertyGroup Condition=\" '$(Configuration)' == 'Release' \">^" +
                    "    <OutputPath>.\\bin\\Release</OutputPath>^" +
                    "    <EnableAsserts>False</EnableAsserts>^" +
                    "  </PropertyGroup>^" +
                    "  <Import Project=\"$(MSBuildExtensionsPath)\\RemObjects Software\\Oxygene\\RemObjects.Oxygene.targets\" />^" +
                    "  <ItemGroup>^" +
                    "    <Reference Include=\"mscorlib\">^" +
                    "      <HintPath>$(Framework)\\mscorlib.dll</HintPath>^" +
                    "    </Reference>^" +
                    "    <Reference Include=\"System\">^" +
                    "      <HintPath>$(Framework)\\System.dll</HintPath>^" +
                    "    </Reference>^" +
                    "    <Reference Include=\"System.Data\">^" +
                    "      <HintPath>$(Framework)\\System.Data.dll</HintPath>^" +
                    "    </Reference>^" +
                    "    <Reference Include=\"System.Xml\">^" +
                    "      <HintPath>$(Framework)\\System.Xml.dll</HintPath>^" +
                    "    </Reference>^" +
                    "    <Reference Include=\"System.Windows.Forms\">^" +
                    "      <HintPath>$(Framework)\\System.Windows.Forms.dll</HintPath>^" +
                    "    </Reference>^" +
                    "  </ItemGroup>^" +
                    "  <ItemGroup />^" +
                    "</Project>^";
            }

            return strText;
        }


        /// <summary>
        /// Returns the bytes of filename by copying it to "temp.dll" in the same folder, reading
        /// the copy and deleting it. Returns null when the copy cannot be found, for example when
        /// the source file is missing and the copy failed.
        /// </summary>
        private byte[] LoadFile(string filename)
        {
            string fileName = string.Empty;
            FileStream fileStream = null;
            byte[] dllBytes = null;

            try
            {
                // The temporary name is fixed, so two calls for files in one folder use the same
                // temp.dll.
                fileName = Path.Combine(Path.GetDirectoryName(filename), "temp.dll");
                // A failed copy is ignored; the File.Exists check below decides whether anything
                // is read.
                try
                {
                    // File.Copy overwrites a temp.dll left from an earlier run.
                    File.Copy(filename, fileName, true);
                }
                catch { }

                if (File.Exists(fileName))
                {
                    fileStream = new FileStream(fileName, FileMode.Open);
                    dllBytes = new byte[(int)fileStream.Length];
                    fileStream.Read(dllBytes, 0, dllBytes.Length);
                }
            }
            finally
            {
                // The temporary file is deleted only when it was actually opened, and a failed
                // delete is ignored.
                if (fileStream != null)
                {
                    fileStream.Close();

                    try
                    {
                        File.Delete(fileName);
                    }
                    catch { }
                }
            }

            return dllBytes;
        }


        /// <summary>
        /// Adds the first interop assembly whose file name contains ".mshtml.dll" to the
        /// setup-project file at fullPath. It adds two linked blocks that share one new key: a pair
        /// of dependency entries under "Hierarchy" and a file entry under "File". The file is
        /// rewritten only if the DLL can be read and loaded; otherwise fullPath is left unchanged.
        /// </summary>
        private void AddMSHTMLLib(string fullPath, SortedList piaList)
        {
            StringBuilder builder = null;
            string pathMSHTML = string.Empty;

            if (piaList != null)
            {
                string piaTemp = string.Empty;
                // Only the values of the sorted list are searched, in key order; the first match
                // wins.
                for (int i = 0; i < piaList.GetValueList().Count; i++)
                {
                    piaTemp = (string)piaList.GetValueList()[i];
                    // The result is compared with zero, so only a positive position counts, and a
                    // bare ".mshtml.dll" name at position 0 is not taken.
                    if (NativeMethods.IndexOfADXString(Path.GetFileName(piaTemp), ".mshtml.dll") > 0)
                    {
                        pathMSHTML = piaTemp;
                        break;
                    }
                }
            }

            if (!String.IsNullOrEmpty(pathMSHTML) && File.Exists(pathMSHTML))
            {
                // Open the file to read from it.
                FileStream fs = new FileStream(fullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                try
                {
                    if (fs != null)
                    {
                        StringWriter writer = new StringWriter();
                        StreamReader sr = new StreamReader(fs, Encoding.Default);
                        try
                        {
                            sr.BaseStream.Seek(0, SeekOrigin.Begin);
                            // Reading line by line and writing with WriteLine turns every line
                            // ending into the writer's newline, and the last line also ends with
                            // one.
                            while (sr.Peek() > -1)
                            {
                                writer.WriteLine(sr.ReadLine());
                            }
                            builder = writer.GetStringBuilder();
                        }
                        finally
                        {
                            if (sr != null)
                                sr.Close();
                            if (writer != null)
                                writer.Close();
                        }
                    }
                }
                finally
                {
                    if (fs != null)
                        fs.Close();
                }

                if (builder.Length > 0)
                {
                    string fileContent = builder.ToString();
                    // A 32-digit uppercase hex GUID with no dashes; the same value links the
                    // hierarchy entries to the file entry below.
                    string id = Guid.NewGuid().ToString("N").ToUpper();
                    StringBuilder builderFolder = new StringBuilder();
                    StringBuilder builderDependency = new StringBuilder();

                    // Create a reference on used Primary Interop Assembly
                    builderDependency.Append("\r\n\"Entry\"");
                    builderDependency.Append("\r\n{");
                    builderDependency.Append("\r\n\"MsmKey\" = \"8:_" + id + "\"");
                    builderDependency.Append("\r\n\"OwnerKey\" = \"8:_UNDEFINED\"");
                    builderDependency.Append("\r\n\"MsmSig\" = \"8:_UNDEFINED\"");
                    builderDependency.Append("\r\n}");
                    builderDependency.Append("\r\n\"Entry\"");
                    builderDependency.Append("\r\n{");
                    builderDependency.Append("\r\n\"MsmKey\" = \"8:_UNDEFINED\"");
                    builderDependency.Append("\r\n\"OwnerKey\" = \"8:_" + id + "\"");
                    builderDependency.Append("\r\n\"MsmSig\" = \"8:_UNDEFINED\"");
                    builderDependency.Append("\r\n}");

                    // The dependency text goes right after the first "{" that follows "Hierarchy".
                    int pos = NativeMethods.IndexOfADXString(fileContent, "\"Hierarchy\"");
                    int pos1 = NativeMethods.IndexOfADXString(fileContent, pos, "{");
                    builder.Insert(pos1 + 1, builderDependency.ToString());
                    // fileContent is refreshed after the insert because later positions are
                    // searched in fileContent but applied to builder; a stale copy would shift
                    // those inserts.
                    fileContent = builder.ToString();

                    string PKT = string.Empty;
                    pathMSHTML = Path.GetFullPath(pathMSHTML);
                    // The DLL is read through LoadFile and loaded from the byte array, so its
                    // name, version and token are read without loading it from its path.
                    byte[] bytesMSHTML = LoadFile(pathMSHTML);
                    if (bytesMSHTML != null && bytesMSHTML.Length > 0)
                    {
                        Assembly asm = Assembly.Load(bytesMSHTML);

                        // Add the file on build
                        string asmDisplayName = asm.GetName().Name + ", Version=";
                        asmDisplayName = asmDisplayName + asm.GetName().Version.ToString(4) + ", Culture=neutral, PublicKeyToken=";
                        byte[] pubKey = asm.GetName().GetPublicKeyToken();
                        for (int j = 0; j < pubKey.Length; j++)
                        {
                            // Each token byte becomes lowercase hex; bytes not above WM_PAINT get
                            // a "0" prefix.
                            if (pubKey[j] > WM_PAINT)
                                PKT += pubKey[j].ToString("x");
                            else
                                PKT += "0" + pubKey[j].ToString("x");
                        }
                        asmDisplayName += PKT;
                        // Backslashes are doubled because the project text stores paths in escaped
                        // form; Path.GetFileName below still returns the plain file name.
                        pathMSHTML = pathMSHTML.Replace(@"\", @"\\");

                        string primaryOutputRef = @"{3C67513D-01DD-4637-8A68-80971EB9504F}";
                        pos = NativeMethods.IndexOfADXString(fileContent, "\"Folder\"");
                        pos1 = NativeMethods.IndexOfADXString(fileContent, pos, primaryOutputRef);
                        // Skips the 38-character GUID plus one separator character, so pos1 points
                        // at the key that follows it in the "Folder" section.
                        pos1 = pos1 + primaryOutputRef.Length + 1;
                        // Takes id.Length + 1 = 33 characters, meaning a "_" plus a 32-character
                        // key. That key becomes the "Folder" value of the new file entry, placing
                        // the DLL in that folder.
                        string refPartOfFile = fileContent.Substring(pos1, id.Length + 1);

                        // The block name uses the same "_" + id key as the hierarchy entries,
                        // which ties the file to its dependency record.
                        builderFolder.Append("\r\n\"{9F6F8455-1EF1-4B85-886A-4223BCC8E7F7}:_" + id + "\"");
                        builderFolder.Append("\r\n{");
                        builderFolder.Append("\r\n\"AssemblyRegister\" = \"3:1\"");
                        builderFolder.Append("\r\n\"AssemblyIsInGAC\" = \"11:FALSE\"");
                        builderFolder.Append("\r\n\"AssemblyAsmDisplayName\" = \"8:" + asmDisplayName + "\"");
                        builderFolder.Append("\r\n    \"ScatterAssemblies\"");
                        builderFolder.Append("\r\n    {");
                        builderFolder.Append("\r\n        \"_" + id + "\"");
                        builderFolder.Append("\r\n        {");
                        builderFolder.Append("\r\n        \"Name\" = \"8:" + Path.GetFileName(pathMSHTML) + "\"");
                        builderFolder.Append("\r\n        \"Attributes\" = \"3:512\"");
                        builderFolder.Append("\r\n        }");
                        builderFolder.Append("\r\n    }");
                        builderFolder.Append("\r\n\"SourcePath\" = \"8:" + pathMSHTML + "\"");
                        builderFolder.Append("\r\n\"TargetName\" = \"8:\"");
                        builderFolder.Append("\r\n\"Tag\" = \"8:\"");
                        builderFolder.Append("\r\n\"Folder\" = \"8:" + refPartOfFile + "\"");
                        builderFolder.Append("\r\n\"Condition\" = \"8:\"");
                        builderFolder.Append("\r\n\"Transitive\" = \"11:FALSE\"");
                        builderFolder.Append("\r\n\"Vital\" = \"11:TRUE\"");
                        builderFolder.Append("\r\n\"ReadOnly\" = \"11:FALSE\"");
                        builderFolder.Append("\r\n\"Hidden\" = \"11:FALSE\"");
                        builderFolder.Append("\r\n\"System\" = \"11:FALSE\"");
                        builderFolder.Append("\r\n\"Permanent\" = \"11:FALSE\"");
                        builderFolder.Append("\r\n\"SharedLegacy\" = \"11:FALSE\"");
                        builderFolder.Append("\r\n\"PackageAs\" = \"3:1\"");
                        builderFolder.Append("\r\n\"Register\" = \"3:1\"");
                        builderFolder.Append("\r\n\"Exclude\" = \"11:FALSE\"");
                        builderFolder.Append("\r\n\"IsDependency\" = \"11:FALSE\"");
                        builderFolder.Append("\r\n\"IsolateTo\" = \"8:\"");
                        builderFolder.Append("\r\n}");

                        // The file entry is inserted after the first "{" following "File". That
                        // position is found in fileContent taken after the hierarchy insert, so it
                        // still matches builder.
                        pos = NativeMethods.IndexOfADXString(fileContent, "\"File\"");
                        pos1 = NativeMethods.IndexOfADXString(fileContent, pos, "{");
                        builder.Insert(pos1 + 1, builderFolder.ToString());

                        // Open the stream and write it.
                        fs = new FileStream(fullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                        try
                        {
                            StreamWriter SW = new StreamWriter(fs, Encoding.Default);
                            SW.Write(builder.ToString());
                            SW.Close();
                        }
                        finally
                        {
                            if (fs != null)
                                fs.Close();
                        }
                    }
                }
            }
        }
    }
}
