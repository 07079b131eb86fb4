using System;
using System.Collections.Generic;
using System.ComponentModel;

using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Contacts {
	/// <summary>
	/// Creates a contact in the contact's folder. Without a picture the contact is put as JSON;
	/// with one, contact and picture are posted as a multipart form (a "json" and a "file" part).
	/// </summary>
	public class ContactNewRequest : BaseRequest<ContactNewResponse> {
		public Contact Contact { get; set; }

		/// <summary>
		/// The local file of the contact's picture, or null.
		/// </summary>
		public String ImageFileName { get; set; }

		public ContactNewRequest(Contact contact) : this(contact, null) {
		}

		public ContactNewRequest(Contact contact, string imageFileName) {
			Contact = contact;
			ImageFileName = imageFileName;
		}

		public override RequestMethod Method {
			get { return String.IsNullOrEmpty(ImageFileName) ? RequestMethod.Put : RequestMethod.Post; }
		}

		public override string RelativeURL {
			get { return "/ajax/contacts?action=new"; }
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
	public class ContactNewResponse : BaseResponse {
		/// <summary>
		/// Holds the id of the new contact.
		/// </summary>
		[JsonName("data")]
		public ContactNewData Data { get; set; }

		public class ContactNewData {
			[JsonName("id")]
			[DefaultValue(null)]
			public string Id { get; set; }
		}
	}
}
