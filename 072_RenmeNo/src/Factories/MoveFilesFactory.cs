/*
 * Lays out the installed files. It ensures the DestFilePath root exists, then copies files in a
 * fixed order from INSTALLDIR and UIExecSourcePath into DestFilePath joined with the install
 * subfolder, using the injected folder and file wrappers. Any step with a non-Success State ends
 * Main and returns this.Result unchanged, and only a full run sets Result.State to Success.
 */
using System;
using System.Collections.Generic;
using System.IO;

using RenmeNo.Commons;
using RenmeNo.Configs;
using RenmeNo.Enums;
using RenmeNo.Interfaces;
using RenmeNo.Modules;

namespace RenmeNo.Factories
{
    /// <summary>
    /// Install By enum <see cref="AppConfig.Commands.Install"/> 
    /// </summary>
    public class MoveFilesFactory : BaseFactoryLib, IActionInstall
    {
        /// <summary>
        /// Wrapper interfaces for operating Folders
        /// </summary>
        public IFolder iFolder { get; private set; }

        /// <summary>
        /// Wrapper interfaces for operating Files
        /// </summary>
        public IFile iFile { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveFilesFactory"/> class.
        /// </summary>
        /// <param name="log">Write logger</param>
        /// <param name="session">Session</param>
        /// <param name="iFolder">new instance of folder </param>
        /// <param name="iFile">new instance of file</param>
        public MoveFilesFactory(
            Action<LogLevelEx, string> log,
            Dictionary<string, string> session,
            IFolder iFolder,
            IFile iFile)
            : base(log, session)
        {
            // Both wrappers are used exactly as passed in, without a factory step.
            this.iFolder = iFolder;
            this.iFile = iFile;
        }

        /// <summary>
        /// Override interfaces Interface.IActionInstall 
        /// </summary>
        /// <returns>Result Task</returns>
        Adapter IActionInstall.Main()
        {
            // This folder is the target of the executable, license and product information copies,
            // and the parent of the BRAVIBEX-DM source folder.
            var destinationInstallPath = Path.Combine(
                                            this.Session[AppConfig.Bootstrapper.DestFilePath],
                                            AppConfig.InstallDef.TVCS_INSTALL_PATH);

            // create root
            if (this.iFolder.GuaranteeFolderExist(
                                    this.Session[AppConfig.Bootstrapper.DestFilePath]).State != ResultState.Success)
            {
                // If the root folder cannot be guaranteed, no copy is attempted.
                return this.Result;
            }

            // copy execute file
            if (this.iFile.InstallFileToDestination(
                                        this.Session["INSTALLDIR"],
                                        destinationInstallPath).State != ResultState.Success)
            {
                // Ends Main when the copy from INSTALLDIR into destinationInstallPath fails, so
                // the later copies are not attempted.
                return this.Result;
            }

            // copy DM Folder BRAVIBEX-DM
            if (this.iFile.InstallBravibexDmFileToDestination(
                                                        Path.Combine(
                                                            destinationInstallPath,
                                                            "BRAVIBEX-DM"),
                                                        Path.Combine(
                                                            this.Session[AppConfig.Bootstrapper.DestFilePath],
                                                            AppConfig.InstallDef.BRAVIBEX_SETUP_PATH)).State != ResultState.Success)
            {
                // The DM copy reads from a subfolder of destinationInstallPath, which the previous
                // step writes into. It writes to BRAVIBEX_SETUP_PATH under DestFilePath, beside
                // the install folder.
                return this.Result;
            }

            // copy lic
            if (this.iFile.InstallAcKeyFileToDestination(
                    Path.Combine(
                        this.Session[AppConfig.Bootstrapper.UIExecSourcePath],
                        "lic"),
                    Path.Combine(
                        destinationInstallPath,
                        "lic")).State != ResultState.Success)
            {
                // The lic folder comes from UIExecSourcePath rather than from INSTALLDIR.
                return this.Result;
            }

            // copy product information
            if (this.iFile.InstallUiFileToDestination(
                    Path.Combine(
                        this.Session[AppConfig.Bootstrapper.UIExecSourcePath],
                        AppConfig.InstallDef.TMCM_PR_INFORMATION_FILENAME),
                    Path.Combine(
                        destinationInstallPath,
                        AppConfig.InstallDef.TMCM_PR_INFORMATION_FILENAME)).State != ResultState.Success)
            {
                // The product information file keeps the same AppConfig file name at source and
                // destination.
                return this.Result;
            }

            // Set only after all five steps have returned Success.
            this.Result.State = ResultState.Success;
            return this.Result;
        }
    }
}
