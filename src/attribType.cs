/*
 * Lists the button IDs for AttributesWithButtons; both components shown here that build such
 * attributes pass a_None.
 */
namespace torneRio
{
    /// <summary>
    /// button IDs
    /// </summary>
    public enum attribType
    {
        a_None,
        a_Model,
        a_Load,
        a_Layer,
        a_RunFF,
        A_RunNL,
        a_RunL,
        a_Run_Buck,
        a_NewFile,
        a_LoadFile,
        a_SaveFile,
        a_Get,
        a_Set,
        a_Delete,
        a_GetPP
    }

}
