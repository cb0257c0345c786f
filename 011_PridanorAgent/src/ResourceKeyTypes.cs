/*
 * Keys for resource lookups. None is first, so it is the enum's default value, 0.
 */
namespace Pridanor.Agent
{
    public enum ResourceKeyTypes
    {
        None,
        Icon_Menu_About,
        Icon_Menu_Exit,
        Already_Running,
        Exit_Confirmation,
        About_Versions_Header,
        About_Agent_Version,
        About_Fetch_Version,
        Common_Done,
        Common_Cancel,
        Common_OK,
        EmptyString
    }
}
