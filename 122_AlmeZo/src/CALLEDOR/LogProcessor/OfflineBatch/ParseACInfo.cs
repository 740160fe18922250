/*
 * Fills the activation-code information table from entity license records. Rows of tb_EntityPRInfo
 * whose code is not yet in tb_ACInfo, or whose stored profile is empty, are read, decomposed
 * through TmPRWrapper and written through the sp_UpdateACInfo stored procedure. When a stored
 * profile is empty, GenerateLicenseProfile builds one from the activation code, and after the
 * procedure call the new profile is saved back to tb_EntityPRInfo. GetPrStatus translates the
 * wrapper's license states into the TMCM_PR_STATE numbers passed as @Status.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using ALMEZO.PR.SERVER;
using static ALMEZO.PR.SERVER.TmPRWrapper;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
  internal class ParseACInfo
  {
    public enum TMCM_PR_STATE
    {
      PR_UNKNOWN = -1,          
      PR_NON_EXPIRED = 0,
      PR_GRACE      = 1,
      PR_EXPIRED = 2,
      PR_NONACTIVATED = 3, 
      PR_INVALID_AC
    };

    /// <summary>
    /// Maps each known wrapper state to its TMCM_PR_STATE counterpart; any other value, including a
    /// stored integer that matches no PR_STATE_LF member, becomes PR_UNKNOWN (-1).
    /// </summary>
    public static TMCM_PR_STATE GetPrStatus(PR_STATE_LF prState)
    {
        TMCM_PR_STATE prStatus = 0;
        switch (prState)
        {
            case PR_STATE_LF.PR_STATE_NONACTIVATED:
                prStatus = TMCM_PR_STATE.PR_NONACTIVATED;
                break;
            case PR_STATE_LF.PR_STATE_EXPIRED:
                prStatus = TMCM_PR_STATE.PR_EXPIRED;
                break;
            case PR_STATE_LF.PR_STATE_NON_EXPIRED:
                prStatus = TMCM_PR_STATE.PR_NON_EXPIRED;
                break;
            case PR_STATE_LF.PR_STATE_GRACE:
                prStatus = TMCM_PR_STATE.PR_GRACE;
                break;
            case PR_STATE_LF.PR_STATE_INVALID_AC:
                prStatus = TMCM_PR_STATE.PR_INVALID_AC;
                break;
            default:
                prStatus = TMCM_PR_STATE.PR_UNKNOWN;
                break;
        }
        return prStatus;
    }

       /// <summary>
       /// Hex-encodes each byte as two uppercase digits, so { 0x0A, 0xFF } becomes "0AFF" and the
       /// result is twice the array length.
       /// </summary>
       private string ByteArrayToString(byte[] ba)
      {
         StringBuilder hex = new StringBuilder(ba.Length * 2);
         foreach (byte b in ba)
            hex.AppendFormat("{0:X2}", b);
         return hex.ToString();
      }

    /// <summary>
    /// Builds a license profile string from an activation code and returns true once it is set. On
    /// a negative decompose status or any exception, strProfile is left as passed in and false is
    /// returned.
    /// </summary>
    private bool GenerateLicenseProfile(String strAC, ref String strProfile)
    {
      string ProductVersion = "01.100.1000";
      bool returnValue = false;
      PrProductImageProfile pri = new PrProductImageProfile();
      PrActivationCode pra = new PrActivationCode();
      try
      {
        Logger.Instance.DebugFormat(" Start to Generate License Profile. AC : {0}", strAC);
        // A negative status means the code could not be decomposed, and no profile is produced.
        int statusDec = PR_decomposeActivationCode(strAC, ref pra);
        if (statusDec >= 0)
        {
          pri.ApplicationName = pra.ApplicationName;
          pri.ProductCode = pra.ProductCode;
          pri.OSVersion = pra.OSVersion;
          pri.LanguageVersion = pra.LanguageVersion;
          // The product image takes its identity from the decomposed code but uses a fixed product
          // version.
          pri.ProductVersion = ProductVersion;
          Logger.Instance.DebugFormat(" AC Information. ApplicationName:{0}, ProductCode:{1}, OSVersion:{2}, LanguageVersion:{3}",pri.ApplicationName,pri.ProductCode,pri.OSVersion,pri.LanguageVersion);
          int suc = 0;
          PrLicenseProfile profCrypt = new PrLicenseProfile();
          PR_initializeLicenseProfile(ref profCrypt);
          PR_activation(strAC, ref pri, ref profCrypt, ref suc);
          // The profile bytes filled in by PR_activation are stored as hex text, the form the
          // caller passes to DecomposeAC and saves to EI_PRProfile.
          strProfile = ByteArrayToString(profCrypt.lic);
          returnValue = true;
        }
      }
      catch (Exception Err)
      {
        Logger.Instance.ErrorFormat(" Can not generate the license profile. Error : {0}", Err.Message);
      }
      return returnValue;
    }

       /// <summary>
       /// Handles each selected row in turn and always returns true, only logging errors. A
       /// PRException skips just the current row, while any other exception, such as a non-numeric
       /// VersionType or SeatsNumber, ends the whole run at the outer catch.
       /// </summary>
       public bool Process()
       {
           try
           {
               using (AlmeZo.CALLEDOR.Utilities.DB.IAutoConn pr_AutoConn = ConnectionPoolSingleton.Instance().ConnPool.GetConnection())
               {
                   // ISNULL turns a missing state into -1, the same value used below to mean no
                   // stored state.
                   string strSelCmd = "SELECT DISTINCT EI_AC, EI_PRProfile, ISNULL(EI_PRState, -1) FROM tb_EntityPRInfo WHERE (EI_AC NOT IN (SELECT DISTINCT AC FROM tb_ACInfo)) " +
                                      "OR (EI_PRProfile = '')";
                   SqlCommand cmd = pr_AutoConn.SqlConn.CreateCommand();
                   cmd.CommandText = strSelCmd;


                   // Three parallel lists filled in reader order, so one index refers to the same
                   // row's code, profile and state.
                   ArrayList al_AC = new ArrayList();
                   ArrayList al_Status = new ArrayList();
                   ArrayList AllPRProfile = new ArrayList();

                   using (SqlDataReader rdr = cmd.ExecuteReader())
                   {
                       while (rdr.HasRows == true && rdr.Read() == true)
                       {
                           al_AC.Add(rdr.GetString(0));
                           AllPRProfile.Add(rdr.GetString(1));
                           al_Status.Add(rdr.GetInt32(2));
                       }
                   }

                   // i_index holds the current row's position, taken before i_idx moves on to the
                   // next row.
                   int i_index = 0;
                   int i_idx = 0;
                   foreach (string strPRProfile in AllPRProfile)
                   {
                       bool bEmptyProfile = false;
                       string strProfile = strPRProfile;
                       string strAC = (string)al_AC[i_idx];
                       int i_prStatus = -1;
                       i_index = i_idx;
                       i_idx += 1;
                       // A profile is generated, and the stored state used, only when the stored
                       // profile is empty; otherwise i_prStatus stays -1 and the state comes from
                       // the decomposed profile. The boolean from GenerateLicenseProfile is not
                       // read, so if generation fails strProfile stays empty.
                       if (0 == strProfile.Length)
                       {
                           bEmptyProfile = true;

                           GenerateLicenseProfile(strAC, ref strProfile);
                           Logger.Instance.DebugFormat(" The decompose license profile is : {0}", strProfile);
                           i_prStatus = int.Parse(al_Status[i_index].ToString());
                       }

                       TmPRWrapper PRDecompose = new TmPRWrapper();
                       try
                       {
                           PRDecompose.DecomposeAC(strProfile);
                           AlmeZo.CALLEDOR.Utilities.DB.IAutoConn pr_AutoConnIntDb = pr_AutoConn;

                           SqlCommand cmdSp = pr_AutoConnIntDb.SqlConn.CreateCommand();
                           cmdSp.CommandType = System.Data.CommandType.StoredProcedure;
                           cmdSp.CommandText = "sp_UpdateACInfo";

                           SqlParameter param = new SqlParameter("@AC", System.Data.SqlDbType.Char);
                           param.Value = (string)al_AC[i_index];
                           cmdSp.Parameters.Add(param);

                           param = new SqlParameter("@ProductCode", System.Data.SqlDbType.VarChar);
                           param.Value = PRDecompose.LicenseInfo.ProductCode;
                           cmdSp.Parameters.Add(param);

                           param = new SqlParameter("@APName", System.Data.SqlDbType.VarChar);
                           param.Value = PRDecompose.LicenseInfo.ApplicationName;
                           cmdSp.Parameters.Add(param);

                           param = new SqlParameter("@OSVersion", System.Data.SqlDbType.VarChar);
                           param.Value = PRDecompose.LicenseInfo.OSVersion;
                           cmdSp.Parameters.Add(param);

                           param = new SqlParameter("@Profile", System.Data.SqlDbType.VarChar);
                           param.Value = strProfile;
                           cmdSp.Parameters.Add(param);
                           param = new SqlParameter("@Status", System.Data.SqlDbType.Int);
                           // A stored state is cast to PR_STATE_LF and then mapped; for example, a
                           // stored value equal to PR_STATE_EXPIRED gives PR_EXPIRED (2).
                           if (i_prStatus != -1)
                           {
                               param.Value = (int)GetPrStatus((PR_STATE_LF) i_prStatus);
                               Logger.Instance.DebugFormat(" Status : {0}", (int)GetPrStatus((PR_STATE_LF) i_prStatus));
                           }
                           else
                           {
                               param.Value = (int)GetPrStatus(PRDecompose.GetLicenseStatus());
                           }
                           cmdSp.Parameters.Add(param);


                           param = new SqlParameter("@ExpiredDate", System.Data.SqlDbType.DateTime);
                           param.Value = PRDecompose.GetExpirationDate();
                           cmdSp.Parameters.Add(param);

                           param = new SqlParameter("@VersionType", System.Data.SqlDbType.SmallInt);
                           param.Value = Int16.Parse(PRDecompose.LicenseInfo.VersionType);
                           cmdSp.Parameters.Add(param);

                           param = new SqlParameter("@SeatCount", System.Data.SqlDbType.Int);
                           param.Value = Int32.Parse(PRDecompose.LicenseInfo.SeatsNumber);
                           cmdSp.Parameters.Add(param);

                           param = new SqlParameter("@Note", System.Data.SqlDbType.NVarChar);
                           param.Value = "";
                           cmdSp.Parameters.Add(param);

                           cmdSp.ExecuteNonQuery();

                           // The generated profile is written back so this row is no longer
                           // selected for having an empty profile.
                           if (bEmptyProfile)
                           {
                               cmdSp.Parameters.Clear();
                               cmdSp.CommandType = System.Data.CommandType.Text;
                               cmdSp.CommandText = @"update tb_EntityPRinfo SET EI_PRProfile = @profile WHERE EI_AC = @ac";

                               param = new SqlParameter("@profile", System.Data.SqlDbType.Char);
                               param.Value = strProfile;
                               cmdSp.Parameters.Add(param);
                               param = new SqlParameter("@ac", System.Data.SqlDbType.Char);
                               param.Value = strAC;
                               cmdSp.Parameters.Add(param);

                               cmdSp.ExecuteNonQuery();
                           }
                       }
                       catch (PRException err)
                       {
                           Logger.Instance.Error(err.Message);
                       }

                   }
               }
           }
           catch (Exception err)
           {
               Logger.Instance.Warn("Failed to parse from tb_EntityPRInfo to tb_ACInfo.", err);
           }

           return true;
       }
  
    }
}
