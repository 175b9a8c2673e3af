/*
 * Stand-in for the Sentinel RMS client library (lsapiw32.dll), built as liblsapiw32.so so that
 * Mono's DllImport of lsapiw32.dll finds it. No license server can be had here, and a stand-in
 * for one always refuses: the library's own housekeeping succeeds, and every call that asks a
 * license server answers VLS_NOT_AUTHORIZED and never gives a license.
 */

#define LS_SUCCESS 0
#define VLS_NOT_AUTHORIZED 0x1B

int VLSinitialize(void)
{
    return LS_SUCCESS;
}

int VLScleanup(void)
{
    return LS_SUCCESS;
}

int VLSerrorHandle(int flag)
{
    (void)flag;
    return LS_SUCCESS;
}

int VLSdisableLocalRenewal(void)
{
    return LS_SUCCESS;
}

int VLSsetContactServer(const char *server_name)
{
    (void)server_name;
    return LS_SUCCESS;
}

int VLSgetVersions(const char *feature_name, int buffer_size, char *versions, char *error)
{
    (void)feature_name; (void)buffer_size; (void)versions; (void)error;
    return VLS_NOT_AUTHORIZED;
}

int VLSgetFeatureInfo(const char *name, const char *version, int index, const char *unit_name, void *feature_info)
{
    (void)name; (void)version; (void)index; (void)unit_name; (void)feature_info;
    return VLS_NOT_AUTHORIZED;
}

int VLSgetServerInfo(void *serv_info, const char *unit_name)
{
    (void)serv_info; (void)unit_name;
    return VLS_NOT_AUTHORIZED;
}

int VLSgetLeaderServerName(char *leader_name, int leader_name_length)
{
    (void)leader_name; (void)leader_name_length;
    return VLS_NOT_AUTHORIZED;
}

int VLSaddFeatureToFile(const char *license_string, const char *file_name, const char *unit_name, void *challenge)
{
    (void)license_string; (void)file_name; (void)unit_name; (void)challenge;
    return VLS_NOT_AUTHORIZED;
}
