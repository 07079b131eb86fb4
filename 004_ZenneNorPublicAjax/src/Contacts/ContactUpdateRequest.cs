using System;
using System.Collections.Generic;

using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Contacts {
	/// <summary>
	/// Changes a contact, addressed by its id and folder. Without a picture the contact is put as
	/// JSON; with one, contact and picture are posted as a multipart form (a "json" and a "file"
	/// part). The timestamp sent is the time of the request, so the client's state counts as the
	/// newest.
	/// </summary>
	public class ContactUpdateRequest : BaseRequest<ContactUpdateResponse> {
		public Contact Contact { get; set; }

		/// <summary>
		/// The local file of the contact's new picture, or null.
		/// </summary>
		public String ImageFileName { get; set; }

		public ContactUpdateRequest(Contact contact) : this(contact, null) {
		}

		public ContactUpdateRequest(Contact contact, string imageFileName) {
			Contact = contact;
			ImageFileName = imageFileName;
		}

		public override RequestMethod Method {
			get { return String.IsNullOrEmpty(ImageFileName) ? RequestMethod.Put : RequestMethod.Post; }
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

		public override string PutData {
			get { return JsonWriter.Serialize(Contact); }
		}

		public override PostData PostData {
			get {
				if (String.IsNullOrEmpty(ImageFileName))
					return null;

				PostData result = new PostData();
				result.AddJSON(JsonWriter.Serialize(Contact));
				result.AddFile(ImageFileName);
				return result;
			}
		}
	}

	/// <summary>
	///
	/// </summary>
	public class ContactUpdateResponse : BaseResponse {
		[JsonName("data")]
		public object Data { get; set; }
	}
}
