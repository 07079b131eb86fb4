/*
 * Sends a password change as a PUT to passwordchange with action=update. The old and new passwords
 * travel together in one JSON object built when PutData is read.
 */
namespace ZenneNor.Public.Ajax
{
    public class PasswordChangeUpdateRequest : BaseRequest<PasswordChangeUpdateResponse>
    {
        public string OldPassword { get; set; }

        public string NewPassword { get; set; }

        public PasswordChangeUpdateRequest(string oldPassword, string newPassword)
        {
            OldPassword = oldPassword;
            NewPassword = newPassword;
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
                return "/ajax/passwordchange?action=update";
            }
        }

        public override string PutData
        {
            get
            {
                // Both properties are copied into the private PasswordHolder so the JSON uses the
                // keys old_password and new_password instead of the C# property names. A null
                // password is passed to the serializer unchanged.
                PasswordHolder _holder = new PasswordHolder();
                _holder.OldPassword = OldPassword;
                _holder.NewPassword = NewPassword;
                return JsonFx.Json.JsonWriter.Serialize(_holder);
            }
        }

        private class PasswordHolder
        {
            [JsonFx.Json.JsonName("new_password")]
            public string NewPassword { get; set; }

            [JsonFx.Json.JsonName("old_password")]
            public string OldPassword { get; set; }
        }
    }
}
