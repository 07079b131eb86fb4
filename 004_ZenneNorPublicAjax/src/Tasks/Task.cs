/*
 * A task of the tasks module. Only what it shares with every object (Id, FolderId) is used by the
 * library: HttpAPI.CreateTask sends it with TaskNewRequest and TaskUpdateRequest addresses it by
 * folder and id.
 */
namespace ZenneNor.Public.Ajax.Tasks
{
    /// <summary>
    /// A task.
    /// </summary>
    public class Task : OXCommonObject<Task>
    {
    }
}
