/*
 * Wraps an ISLM license-server interface to start and stop the Sentinel library, list license
 * buckets on a server, read expiry and count details for the licenses used by validation checks,
 * and find which required licenses a bucket lacks. Each query method first points the library at a
 * server with VLSsetContactServer and then reads features through WrapperVLSgetFeatureInfo, either
 * by name or by walking indexes from 0. The query methods report failures through ref error
 * strings instead of throwing. The static SentinelErrorMsg, which turns status codes into text, is
 * created only in InitSentinel, so InitSentinel runs before the other methods.
 */
using TalbeRia.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace TalbeRia
{
  /// <summary>
  /// Value type holding one license's details as filled by GetMandatoryLicInfoFromServerBucket;
  /// dates are yyyy-MM-dd strings in local time, and NumberOfTokens is never set there, so it stays
  /// 0. Being a struct, a copy read from a list does not change the stored entry.
  /// </summary>
  public struct LicenseInfo
  {
    private string licenseName;
    public string LicenseName
    {
      get
      {
        return licenseName;
      }
      set
      {
        licenseName = value;
      }
    }

    private string bucket;
    public string Bucket
    {
      get
      {
        return bucket;
      }
      set
      {
        bucket = value;
      }
    }

    private string expiryDate;
    public string ExpiryDate
    {
      get
      {
        return expiryDate;
      }
      set
      {
        expiryDate = value;
      }
    }

    private string _birthDate;
    public string BirthDate
    {
      get
      {
        return _birthDate;
      }
      set
      {
        _birthDate = value;
      }
    }

    private int _licVersion;
    public int LicVersion
    {
      get
      {
        return _licVersion;
      }
      set
      {
        _licVersion = value;
      }
    }

    public int NumberOfLic { get; set; }
    public int NumberOfTokens { get; set; }
  }

  public class SLMBucketInfo : ISLMBucketInfo
  {
    /// <summary>
    /// Feature name queried first by GetBucketList; when the server has it, its versions string
    /// alone supplies the bucket names.
    /// </summary>
    private const string UNIFIED_POOL_LICENSE_NAME = "SLM_Pool";
    private ISLM _slm;
    /// <summary>
    /// Shared by all instances and assigned only in InitSentinel, so a method that runs before it
    /// finds it null.
    /// </summary>
    static volatile SentinelErrorMessage SentinelErrorMsg;

    /// <summary>
    /// Constructor
    /// </summary>
    public SLMBucketInfo(ISLM slm)
    {
      Slm = slm;
    }

    /// <summary>
    /// Get the current Sentinel SLM interop wrapper.
    /// </summary>
    public ISLM Slm
    {
      get { return _slm; }
      private set { _slm = value; }
    }

    /// <summary>
    /// Multiplies the seconds by 10,000,000 to get 100-nanosecond FILETIME ticks and adds the fixed
    /// offset between the Unix epoch and the FILETIME epoch, then converts from UTC to local time.
    /// Example: "0" gives a tick count equal to the offset itself, which is the Unix epoch in UTC.
    /// </summary>
    static DateTime GetLocalTimeFromTimeT(string time_t)
    {
      var time = UInt32.Parse(time_t);
      return DateTime.FromFileTimeUtc(10000000L * time + 116444736000000000L).ToLocalTime();
    }


    /// <summary>
    /// Initialize SLM API at local server
    /// </summary>
    /// <returns></returns>
    public bool InitSentinel()
    {
      // Returns false only when a call throws; a failing VLSinitialize status goes to
      // GetErrorMessage, whose text is dropped, and the method still returns true.
      try
      {
        SentinelErrorMsg = new SentinelErrorMessage();
        var status = Slm.VLSinitialize();
        if (!Slm.IsSuccessCode(status))
        {
          SentinelErrorMsg.GetErrorMessage(status);
        }
        else
        {
          // Error handling and local renewal are switched off only after a successful initialize.
          Slm.VLSerrorHandle(false);
          Slm.VLSdisableLocalRenewal();
        }
      }
      catch
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Deallocates all VLS buffers and structures.
    /// </summary>
    public void CleanupSentinel()
    {
      try
      {
        // Exceptions are swallowed and a failing status only goes to GetErrorMessage, so the
        // caller gets no sign of a failed cleanup.
        var status = Slm.VLScleanUp();
        if (!Slm.IsSuccessCode(status))
        {
          SentinelErrorMsg.GetErrorMessage(status);
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Scans the license server and finds all buckets that have licenses
    /// </summary>
    /// <param name="server">license setver</param>
    /// <param name="buckets">list of buckets</param>
    /// <param name="error">error from server</param>
    public void GetBucketList(string server, ref List<string> buckets, ref string error)
    {
      try
      {
        int numLicenses = 0;
        string version;
        string defaultBucket = "Default";
        // On a contact failure error is set, but control still reaches the sort and the Default
        // insert below.
        uint status = (uint)Slm.VLSsetContactServer(server);
        if (!Slm.IsSuccessCode(status))
        {
          error = SentinelErrorMsg.GetErrorMessage((int)status);
        }
        else
        {
          // First try the unified pool...
          StringBuilder versions = new StringBuilder(300);
          StringBuilder error_string = new StringBuilder(300);
          // versions comes back as a space-separated list; empty pieces from repeated spaces are
          // skipped, so "B1  B2" adds B1 and B2.
          status = (uint)Slm.VLSgetVersions(UNIFIED_POOL_LICENSE_NAME, 300, versions, error_string);
          if(Slm.IsSuccessCode(status))
          {
            foreach (var b in versions.ToString().Split(' '))
            {
              if (!String.IsNullOrEmpty(b))
              {
                buckets.Add(b);
              }
            }
          }
          else
          {
            status = 0; // Need this since there was an SLM failure 18 returned to indicate the unified pool license wasn't there.
            // Didn't find the unified pool, search over all the features...
            while (Slm.IsSuccessCode(status))
            {
              // Each pass asks for the feature at index numLicenses, counting up from 0, with a
              // freshly sized struct; a feature with an empty version belongs to Default, any
              // other version is added once.
              VLSFeatureInfo featureInfo = new VLSFeatureInfo();
              featureInfo.structSz = Marshal.SizeOf(featureInfo);

              status = (uint)Slm.WrapperVLSgetFeatureInfo(null, null, numLicenses++, "", ref featureInfo);
              if (Slm.IsSuccessCode(status))
              {
                version = featureInfo.version;
                if (String.IsNullOrEmpty(version)) defaultBucket = "Default";
                else
                {
                  if (!buckets.Contains(version))
                  {
                    buckets.Add(version);
                  }
                }
              }
              else
              {
                // VLS_NO_MORE_FEATURES marks the end of the feature list; any other failure is
                // reported as an error.
                if (status == SentinelErrorMessage.VLS_NO_MORE_FEATURES)
                {
                  // we hit the end of the licenses on the server
                  break;
                }
                else
                {
                  error = SentinelErrorMsg.GetErrorMessage((int)status);
                  break;
                }
              }
            }
          }
        }
        // Sorting before the insert keeps Default first whatever the other names are; the caller's
        // list is not cleared, so earlier entries are sorted in too.
        buckets.Sort();
        buckets.Insert(0, defaultBucket);
      }
      catch (Exception e)
      {
        error = e.Message;
      }
    }
    /// <summary>
    /// needed licene information
    /// </summary>
    /// <param name="server">license server</param>
    /// <param name="bucket">bucket</param>
    /// <param name="licInfoLst">licensce info for all licenses</param>
    /// <param name="error">retruned error</param>
    /// <param name="numLicOnServer">running total of the server's licenses; this bucket's count is added</param>
    /// 
    public void GetMandatoryLicInfoFromServerBucket(string server, string bucket, 
      ref List<LicenseInfo> licInfoLst, ref string error, 
      ref int numLicOnServer)
    {
      // Read before the try block, so an exception here reaches the caller instead of being put
      // into error.
      List<string> allLicensesUsedForChecks = Global.UpgradeSpecFactory.GetAllLicUsedForValidationChecks();

      try
      {
        int status = Slm.VLSsetContactServer(server);

        if (!Slm.IsSuccessCode(status))
        {
          error = SentinelErrorMsg.GetErrorMessage(status);
          return;
        }
        // The caller's list is replaced only after the server is contacted; on a contact failure
        // it keeps its old content.
        licInfoLst = new List<LicenseInfo>();
        // The comparison ignores case, so "Default" or "DEFAULT" become the empty bucket name.
        string bucketName = String.Compare(bucket, "default", true) == 0 ? "" : bucket;
        
        // The bucket's licenses are counted on every call and added to the caller's running
        // total for the server.
        { 
          VLSFeatureInfo feature = new VLSFeatureInfo();
          feature.structSz = Marshal.SizeOf(feature);
          int retval = 0;
          int i = 0;
          // Counts features by index until a call fails. Example: features at indexes 0 to 2 and
          // code 10 at index 3 leave i at 3, which is added to numLicOnServer.
          while (retval == 0)
          {
            retval = Slm.WrapperVLSgetFeatureInfo(null, bucketName, i, "", ref feature);
            if (retval == 0)
            {
              i++;
            }
          }
          // Any stopping code other than 10 sets error and returns before the total changes and
          // before any license is read.
          if (retval != 10)
          {
            error = String.Format("{0} [{1}]", Global.GetString("ErrorCountingLicInBucket"), bucketName);
            return;
          }
          numLicOnServer = numLicOnServer + i;        
        }
        // query the servers for monolithic licenses
        foreach (string name in allLicensesUsedForChecks)
        {
          VLSFeatureInfo feature = new VLSFeatureInfo();
          feature.structSz = Marshal.SizeOf(feature);
          status = Slm.WrapperVLSgetFeatureInfo(name, bucketName, 0, "", ref feature);
          if (Slm.IsSuccessCode(status))
          {
            // An expiry value of 100 or less is reported as an unreadable expiry date and ends the
            // method, leaving already added entries in the list.
            if (feature.death_day <= 100)
            {
              error = Global.GetString("ErrorReadingExpDate");
              return;
            }

            LicenseInfo license = new LicenseInfo();
            license.LicenseName = feature.feature_name;
            // An empty version is shown as bucket Default, matching the bucket names built by
            // GetBucketList.
            license.Bucket = String.IsNullOrEmpty(feature.version) ? "Default" : feature.version;
            license.ExpiryDate = GetLocalTimeFromTimeT(feature.death_day.ToString()).ToString("yyyy-MM-dd");
            license.BirthDate = GetLocalTimeFromTimeT(feature.birth_day.ToString()).ToString("yyyy-MM-dd");
            license.LicVersion = feature.license_version;
            license.NumberOfLic = feature.num_licenses;

            licInfoLst.Add(license);
          }
          else if (status != 18) 
          {
            // Status 18 is passed over, so that license is simply absent from the list; any other
            // failure stops the scan.
            error = SentinelErrorMsg.GetErrorMessage(status);
            return;
          }
        }
      }
      catch (Exception e)
      {
        error = e.Message;
      }
    }

    /// <summary>
    /// Appends to lstMissingKeys, without clearing it, each license name from the bucket's upgrade
    /// spec that the server does not return (status 18) or returns with an expiry value of 100 or
    /// less. Other failures set error but the loop goes on, so error holds the last such failure.
    /// </summary>
    public void GetMissingLicenses(string server, IBravilioBucket bucketObj, ref List<string> lstMissingKeys, 
                                   ref string error)
    {
      // Rejects an unknown bucket type before the server is contacted, and logs it.
      if (bucketObj.BucketType == LicensingLevelFlags.LicServerTypeNotFound)
      {
        error = Global.GetString("InvalidLicServerType");
        Trace.TraceError("Invalid server type (GetMissingLicenses(...)");
        return;
      }

      //Get list to check...
      List<string> lstCheck = new List<string>();

      // Names come from GetLicToAdd applied to the bucket's current licenses; a null or empty
      // result leaves nothing to check, so only the server contact is made.
      List<BravilioLicSpec> lstLic = bucketObj.BucketUpgradeSpec.GetLicToAdd(bucketObj.ColBravilioLic);
      if (lstLic != null && lstLic.Count > 0)
      {
        foreach(var lic in lstLic)
        {
          lstCheck.Add(lic.Name);
        }
      }      
      try
      {
        int status = Slm.VLSsetContactServer(server);

        if (!Slm.IsSuccessCode(status))
        {
          error = SentinelErrorMsg.GetErrorMessage(status);
          return;
        }
        // query the servers for monolithic licenses
        foreach (string name in lstCheck)
        {
          VLSFeatureInfo feature = new VLSFeatureInfo();
          feature.structSz = Marshal.SizeOf(feature);
          string strBukName = String.Compare(bucketObj.BucketName, "default", true) == 0 ? "" : bucketObj.BucketName;
          status = Slm.WrapperVLSgetFeatureInfo(name, strBukName, 0, "", ref feature);
          if ((Slm.IsSuccessCode(status) && feature.death_day <= 100) || (status == 18))
          {
            lstMissingKeys.Add(name);
            continue;
          }
          if (!Slm.IsSuccessCode(status))
          {
            error = SentinelErrorMsg.GetErrorMessage(status);
          }
        }
      }
      catch (Exception e)
      {
        error = e.Message;
      }
    }
  }
}
