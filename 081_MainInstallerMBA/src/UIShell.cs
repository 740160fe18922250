/*
 * Runs the installer's dialog loop. Start reads CurrentDialogIndex, creates the dialog type found
 * there with the runtime, the bootstrapper and this shell, and shows it modally. The dialogs steer
 * the loop through GoNext, GoPrev, GoTo, Exit, Cancel or GoFail, which only change that shared
 * index, and the loop reads it again once the dialog closes. An index outside the list ends the
 * loop, except -99, which shows FailDialog. In silent mode dialogs are created but never shown.
 */
using MainInstallerMBA.CustomDialogs;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Threading.Tasks;

namespace MainInstallerMBA
{
    /// <summary>
    /// Manage dialog cycle
    /// </summary>
    public class UIShell 
    {
        public UIShell(int currentViewIndex, ManagedDialogs installDialogs, AppRuntime runtime, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication bootstrapper)
        {
            // SetCompatibleTextRenderingDefault throws if any window already exists, so it runs
            // here, before Start creates the first dialog.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            currentRuntime = runtime;
            Dialogs = installDialogs;
            BootstrapperApp = bootstrapper;
            // The start index comes from the caller, and Start begins with the dialog at that
            // position.
            CurrentDialogIndex = currentViewIndex;
        }

        #region Variable Definition
        /// <summary>
        /// Backing field for CurrentDialogIndex. Start reads -1 or any other out-of-range value as
        /// finished, and -99 as failure.
        /// </summary>
        private int currentViewIndex;
        /// <summary>
        /// Stays null until Start creates the first dialog.
        /// </summary>
        private BaseDialog currentView;
        public ManagedDialogs Dialogs { get; }
        private AppRuntime currentRuntime;
        public AppRuntime CurrentRuntime
        {
            get { return currentRuntime; }
            set { currentRuntime = value; }
        }
        public BootstrapperApplication BootstrapperApp { get; set; }
        public object RuntimeContext { get; }
        public string Log { get; }
        public bool UserInterrupted { get; set; }
        public List<string> Errors { get; }
        public bool ErrorDetected { get; set; }
        public string CustomErrorDescription { get; set; }
        #endregion

        #region Public Method
        public void Start()
        {
            try
            {
                // Each pass handles one dialog. The loop ends only through the break below or an
                // exception. With three dialogs, index 3 or -1 breaks, while -99 goes on and shows
                // FailDialog.
                while (true)
                {
                    //Last Dialog
                    if ((CurrentDialogIndex < 0 || CurrentDialogIndex >= Dialogs.Count) && CurrentDialogIndex != -99)
                        break;

                    // -99 is not a list position, so it maps straight to FailDialog.
                    Type dialogType = CurrentDialogIndex == -99 ? typeof(FailDialog) : Dialogs[CurrentDialogIndex];

                    #region 對話框處理
                    // In silent mode, a current view of the same type has already been built. The
                    // loop waits one second, blocking this thread, and checks again until other
                    // code changes the index.
                    if (BootstrapperApp.Command.Display == Display.None && CurrentView != null && dialogType == CurrentView.GetType())
                    {
                        Task.Run(async () =>
                        {
                            await Task.Delay(1000);
                        }).Wait();
                    }
                    else
                    {
                        // Activator picks a constructor that accepts these three argument types.
                        // If none exists, the exception is caught below and the loop ends.
                        BaseDialog view = (BaseDialog)Activator.CreateInstance(dialogType, CurrentRuntime, BootstrapperApp, this);
                        view.ShowIcon = false;
                        view.FormBorderStyle = FormBorderStyle.Fixed3D;
                        view.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
                        view.MinimizeBox = false;
                        view.MaximizeBox = false;

                        // The next dialog opens at the previous dialog's desktop location and
                        // keeps its control box setting, so the window seems to stay in place.
                        if (CurrentView != null)
                        {
                            view.StartPosition = FormStartPosition.Manual;
                            view.Location = CurrentView.DesktopLocation;
                            view.ControlBox = CurrentView.ControlBox;   //Use current setting
                            CurrentView.TopLevel = false;
                            view.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                        }
                        else
                        {
                            // Only the first dialog is centred on the screen.
                            view.StartPosition = FormStartPosition.CenterScreen;
                        }

                        // Set before showing, so the dialog and Cancel can reach it through
                        // CurrentView.
                        CurrentView = view;
                        if (BootstrapperApp.Command.Display != Display.None && !view.IsDisposed)
                        {
                            // Blocks until the dialog closes. The dialog must change
                            // CurrentDialogIndex before closing, or the same dialog is created and
                            // shown again. In silent mode the view is only constructed and never
                            // shown, nor is one that already closed itself in its constructor
                            // (the passive path of several dialogs).
                            view.ShowDialog();
                        }
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Any failure is written to the Burn engine log, and Start then returns normally.
                BootstrapperApp.Engine.Log(LogLevel.Error, string.Format("[UIShell.Start] Exception={0}",ex));
                //Fail: Can't continue
            }

        }

        public BaseDialog CurrentView
        {
            get { return currentView; }
            set { currentView = value; }
        }

        /// <summary>
        /// The index has no range check. Only Start gives meaning to out-of-range values.
        /// </summary>
        public int CurrentDialogIndex
        {
            get
            {
                return currentViewIndex;
            }
            set
            {
                currentViewIndex = value;
            }
        }

        #endregion

        #region Control methods
        /// <summary>
        /// For example, at index 2 of three dialogs, GoNext gives 3, and the loop ends after the
        /// current dialog closes.
        /// </summary>
        public void GoNext()
        {
            CurrentDialogIndex++;
        }

        /// <summary>
        /// GoPrev from 0 gives -1, which ends the loop.
        /// </summary>
        public void GoPrev()
        {
            CurrentDialogIndex--;
        }

        /// <summary>
        /// Any index is accepted. Start treats out-of-range values, other than -99, as the end.
        /// </summary>
        public void GoTo(int index)
        {
            CurrentDialogIndex = index;
        }

        public void GoTo<T>()
        {

        } 
        #endregion
        public void Cancel()
        {

            // Uses the install wording for the confirmation text by default.
            var msg = string.Format(currentView.Resources.GetString("InfoMsg_CancelDialogContent"),
                                              currentView.Resources.GetString("Action_Installed"),
                                              currentView.Resources.GetString("LaunchAction_Install"));

            // Switches to the uninstall wording when the runtime's action is Uninstall.
            if (currentView.Runtime.Action == LaunchAction.Uninstall)
            {
                msg = string.Format(currentView.Resources.GetString("InfoMsg_CancelDialogContent"),
                                                  currentView.Resources.GetString("Action_Uninstalled"),
                                                  currentView.Resources.GetString("LaunchAction_Uninstall"));
            }

            // Asks for confirmation only when a UI is displayed. In silent mode the cancel goes
            // ahead without asking.
            if (this.currentView == null || this.BootstrapperApp == null || this.BootstrapperApp.Command.Display == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.None ||
                System.Windows.Forms.MessageBox.Show(
                    msg
                , currentView.Resources.GetString("SetupHeader")
                , MessageBoxButtons.YesNo
                , MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                // Records the cancel both in the runtime and in the Burn variable ACTIONSTATE.
                currentView.Runtime.State = (int)ActionState.Cancelled;
                currentView.SetBurnVariable("ACTIONSTATE", currentView.Runtime.State.ToString());
                // Ends the loop once the current dialog closes.
                CurrentDialogIndex = -1;
            }
        }
        public void Exit()
        {
            // Ends the loop without touching the action state, unlike Cancel.
            CurrentDialogIndex = -1;
        }

        public void GoFail()
        {
            // FailDialog is shown next. The index stays at -99, so FailDialog is shown again
            // unless it sets another index before closing.
            CurrentDialogIndex = -99;
        }


        public void StartExecute()
        {
        }
    }
}
