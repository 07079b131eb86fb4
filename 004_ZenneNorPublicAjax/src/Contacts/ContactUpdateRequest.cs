using System;
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Contacts {
	/// <summary>
	/// Changes a contact, addressed by its id and folder. Contact and picture are sent as by
	/// <see cref="ContactNewRequest"/>. The timestamp sent is the time of the request, so the
	/// client's state counts as the newest.
	/// </summary>
	public class ContactUpdateRequest : ContactNewRequest {
		public ContactUpdateRequest(Contact contact) : this(contact, null) {
		}

		public ContactUpdateRequest(Contact contact, string imageFileName) : base(contact, imageFileName) {
		}

		public override string RelativeURL {
			get { return "/ajax/contacts?action=update"; }
		}

		public override List<Parameter> URLParameters {
			get {
				List<Parameter> result = new List<Parameter>();
				result.Add(new Parameter("id", Contact.Id));
				result.Add(new Parameter("folder", Contact.FolderId));
				result.Add(new Parameter("timestamp", Tools.DateTimeToJsonDate(DateTime.UtcNow).ToString("0")));
				return result;
			}
		}
	}
}
