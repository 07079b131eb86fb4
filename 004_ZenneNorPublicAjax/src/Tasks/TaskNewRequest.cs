using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Tasks
{
    /// <summary>
    /// Creates a task in the task's folder; the answer carries the new task's id, as the answer to
    /// <see cref="TaskUpdateRequest"/> does.
    /// </summary>
    public class TaskNewRequest : BaseRequest<TaskUpdateResponse>
    {
        public Task Task { get; set; }

        public TaskNewRequest(Task task)
        {
            Task = task;
        }

        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.Put;
            }
        }

        public override string RelativeURL
        {
            get
            {
                return "/ajax/tasks?action=new";
            }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> _ret = new List<Parameter>();
                _ret.Add(new Parameter("folder", Task.FolderId));

                return _ret;
            }
        }

        public override string PutData
        {
            get
            {
                return JsonFx.Json.JsonWriter.Serialize(Task);
            }
        }
    }
}
