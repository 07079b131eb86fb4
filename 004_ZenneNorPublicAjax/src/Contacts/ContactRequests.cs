/*
 * Builds the request that deletes a contact and the reply type that goes with it. The request is a
 * PUT to the contacts endpoint with the delete action. The timestamp goes in the query string, and
 * a JSON body carries the contact's id and folder. The response only exposes the untyped "data"
 * member of the reply.
 */
using System;
using System.Collections.Generic;

using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Contacts {
	/// <summary>
	///
	/// </summary>
	public class ContactDeleteRequest : BaseRequest<ContactDeleteResponse> {
		public Contact Contact { get; set; }

		public String TimeStamp { get; set; }

		/// <summary>
		///
		/// </summary>
		/// <param name="contact"></param>
		/// <param name="timestamp"></param>
		public ContactDeleteRequest(Contact contact, string timestamp) {
			// Neither argument is checked here. A null contact fails only later, when PutData
			// reads its Id and throws a NullReferenceException.
			Contact = contact;
			TimeStamp = timestamp;
		}

		/// <summary>
		///
		/// </summary>
		/// <value></value>
		public override RequestMethod Method {
			get { return RequestMethod.Put; }
		}

		/// <summary>
		///
		/// </summary>
		/// <value></value>
		public override string RelativeURL {
			get { return "/ajax/contacts?action=delete"; }
		}

		/// <summary>
		///
		/// </summary>
		/// <value></value>
		public override List<Parameter> URLParameters {
			get {
				List<Parameter> result = new List<Parameter>();
				// The timestamp travels in the URL and never in the JSON body.
				result.Add(new Parameter("timestamp", TimeStamp));
				return result;
			}
		}

		/// <summary>
		///
		/// </summary>
		/// <value></value>
		public override string PutData {
			get {
				Dictionary<string, object> data = new Dictionary<string, object>();
				data.Add("id", Contact.Id);
				data.Add("folder", Contact.FolderId);
				// JsonFx writes the dictionary as a two-member object, so a contact with id 5 in
				// folder 3 gives {"id":5,"folder":3} when both are numbers.
				return JsonWriter.Serialize(data);
			}
		}
	}

	/// <summary>
	///
	/// </summary>
	public class ContactDeleteResponse : BaseResponse {
		/// <summary>
		///
		/// </summary>
		[JsonName("data")]
		public object Data { get; set; }
	}

	/// <summary>
	///
	/// </summary>
	public class Contact : ContactData<Contact> {
	}
}
