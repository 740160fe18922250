/*
 * Migrates stored version 1 policies to version 2 in a single pass. It loads the component
 * schemas, reads the eligible policies (all of them, or only the one named by the first argument),
 * and for each row picks a version, writes it to the policy, and stores managed settings on the
 * profile when some were generated. A failed update is logged and the loop moves on to the next
 * row.
 */
using System;

namespace PolicyMigrationTool
{
    class Program
    {
        /// <summary>
        /// Values written to PolicyVersion: 1 means migrated without managed settings and 2 means
        /// migrated with them. Rows whose settings differ keep 0, so, like rows at 1, they are
        /// selected again on a later run.
        /// </summary>
        private const int iCompleteMigration = 1;
        private const int iCompleteMigrationWithManagedSettings = 2;

        static void Main(string[] args)
        {
            Logger.Instance.DebugFormat("Start to migrate V1 policies to V2.");
            String strPolicyName = String.Empty;

            // Read policy name from arguments
            if (args.Length > 0)
            {
                strPolicyName = args[0];
                Logger.Instance.DebugFormat("Only migrate policy which the name is {0}.", strPolicyName);
            }

            PolicySchemaHandler handler = new PolicySchemaHandler();
            // A return of -1 still leaves an empty schema set, so every row then ends at version 0
            // or 1.
            handler.LoadAllProductPolicySchema();

            PolicyDBWrapper db = new PolicyDBWrapper(((AlmeZo.CALLEDOR.Utilities.Configuration.IConnectionString)new AlmeZo.CALLEDOR.Utilities.Configuration.SystemConnectionStrings("/WebApp/Login.aspx", "db_CMConnectionString")).GetConnectionString());
            foreach (System.Data.DataRow eachRow in db.GetPreviousPolicy(strPolicyName).Rows)
            {
                Int32 iPolicyVersion = 0;
                String strManagedSetting = String.Empty;
                // This loop always writes -1 for Deviations and 0 for isInherited.
                Int32 iDeviations = -1;

                // Settings and ActivatedSettings are compared as text; only rows where they are
                // equal get a version above 0.
                if (eachRow["Settings"].ToString() == eachRow["ActivatedSettings"].ToString())
                {
                    iPolicyVersion = iCompleteMigration;

                    strManagedSetting = handler.GenerateManagedSetting(eachRow["ProductID"].ToString(), eachRow["Settings"].ToString());

                    if (strManagedSetting.Length > 0)
                    {
                        iPolicyVersion = iCompleteMigrationWithManagedSettings;
                    }
                }

                Logger.Instance.DebugFormat("Name:{0},PolicyID:{1},ProfileID:{2},PolicyVersion:{3},ManagedSettings:{4}",
                        eachRow["DisplayName"].ToString(),
                        eachRow["PolicyID"].ToString(),
                        eachRow["ProfileID"].ToString(),
                        iPolicyVersion,
                        strManagedSetting.ToString());

                if (db.UpdatePolicy(eachRow["PolicyID"].ToString(), iPolicyVersion, iDeviations, 0))
                {
                    // The profile is written only after the policy update succeeds. If the profile
                    // write then fails, the policy already holds version 2, and GetPreviousPolicy
                    // will leave it out on the next run.
                    if (iPolicyVersion == iCompleteMigrationWithManagedSettings)
                    {
                        if (!db.UpdateProfile(eachRow["ProfileID"].ToString(), strManagedSetting))
                        {
                            Logger.Instance.ErrorFormat("Update profile failed.Name:{0},ProfileID:{1}", eachRow["DisplayName"].ToString(), eachRow["ProfileID"].ToString());
                        }
                    }
                }
                else
                {
                    Logger.Instance.ErrorFormat("Update policy failed.Name:{0},PolicyID:{1}", eachRow["DisplayName"].ToString(), eachRow["PolicyID"].ToString());
                }
            }

            Logger.Instance.Debug("Migrating V1 policies to V2 complete.");
        }
    }
}
