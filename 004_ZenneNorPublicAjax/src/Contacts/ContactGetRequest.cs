using System;
using System.Collections.Generic;

using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Contacts {
	/// <summary>
	/// Reads one contact of an address book folder.
	/// </summary>
	public class ContactGetRequest : BaseRequest<ContactGetResponse> {
		public String Id { get; set; }

		public String FolderId { get; set; }

		/// <summary>
		///
		/// </summary>
		/// <param name="id">The contact's id.</param>
		/// <param name="folderId">The address book folder holding the contact.</param>
		public ContactGetRequest(string id, string folderId) {
			Id = id;
			FolderId = folderId;
		}

		public override RequestMethod Method {
			get { return RequestMethod.Get; }
		}

		public override string RelativeURL {
			get { return "/ajax/contacts?action=get"; }
		}

		public override List<Parameter> URLParameters {
			get {
				List<Parameter> result = new List<Parameter>();
				result.Add(new Parameter("id", Id));
				result.Add(new Parameter("folder", FolderId));
				return result;
			}
		}
	}

	/// <summary>
	///
	/// </summary>
	public class ContactGetResponse : BaseResponse {
		/// <summary>
		/// The contact read.
		/// </summary>
		[JsonName("data")]
		public Contact Contact { get; set; }
	}
}
