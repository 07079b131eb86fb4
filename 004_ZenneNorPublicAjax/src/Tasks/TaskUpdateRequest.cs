/*
 * Updates a task with a PUT to action=update. The task is identified by folder, id and timestamp
 * query parameters, and the task itself is sent as JSON.
 */
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Tasks
{
    public class TaskUpdateRequest : BaseRequest<TaskUpdateResponse>
    {
        public Task Task { get; set; }

        public string TimeStamp { get; set; }

        public TaskUpdateRequest(Task task, string timestamp)
        {
            Task = task;
            TimeStamp = timestamp;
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
                return "/ajax/tasks?action=update";
            }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                // Values are read from Task each time, in the order folder, id, timestamp, so a
                // null Task throws here.
                List<Parameter> _ret = new List<Parameter>();
                _ret.Add(new Parameter("folder", Task.FolderId));
                _ret.Add(new Parameter("id", Task.Id));
                _ret.Add(new Parameter("timestamp", TimeStamp));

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
