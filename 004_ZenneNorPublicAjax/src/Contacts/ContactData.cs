/*
 * Defines a generic abstract base for a contact record, with one public property per contact
 * field: names, emails, business, home and other addresses, phones, free-text user fields and a
 * distribution list. Each property carries a JsonName key that ties it to a JSON member and reads
 * its private backing field directly. Each property writes through the inherited Set, which gets
 * the field by reference and the property name from nameof. Strings use null to mean unset and
 * ints use int.MinValue. Birthday and anniversary are kept as nullable doubles, with DateTime
 * wrappers marked JsonIgnore that convert through Tools. The only state is the backing fields.
 */
using System;
using System.ComponentModel;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Contacts
{
  /// <summary>
  /// Storage class of <see cref="ZenneNor.Ajax.Contacts.Contact Ajax.Contacts.Contact"/>
  /// </summary>
  public abstract class ContactData<T> : OXCommonObject<T> where T : class, new()
  {
    #region JSON & DB fields
#pragma warning disable 649
    /// <summary>
    /// Name
    /// </summary>
    [JsonName("title")][DefaultValue(null)][OXColumnID(505)] public string Title
    {
      // Reads skip the base class and return the field as stored, which is null until something is
      // assigned; only writes go through Set.
      get { return title; }
      // The name handed to Set comes from nameof, so renaming the property changes that string,
      // while the JSON key "title" stays as written in the JsonName attribute.
      set { Set(ref title, value, nameof(Title)); }
    }

    /// <summary>
    /// Name
    /// </summary>
    [JsonName("last_name")][DefaultValue(null)][OXColumnID(502)] public string LastName
    {
      get { return lastName; }
      set { Set(ref lastName, value, nameof(LastName)); }
    }

    /// <summary>
    /// Name
    /// </summary>
    [JsonName("first_name")][DefaultValue(null)][OXColumnID(501)] public string FirstName
    {
      get { return firstName; }
      set { Set(ref firstName, value, nameof(FirstName)); }
    }

    /// <summary>
    /// Name
    /// </summary>
    [JsonName("display_name")][DefaultValue(null)][OXColumnID(500)] public string DisplayName
    {
      // DisplayName has its own field and setter; nothing here builds it from FirstName and
      // LastName or updates it when they change.
      get { return displayName; }
      set { Set(ref displayName, value, nameof(DisplayName)); }
    }

    /// <summary>
    /// Name
    /// </summary>
    [JsonName("second_name")][DefaultValue(null)][OXColumnID(503)] public string MiddleName
    {
      // The property is MiddleName, the field is secondName and the JSON key is "second_name", so
      // a search by any one of these names misses the other two.
      get { return secondName; }
      // Set receives "MiddleName", the property name, not the field name or the JSON key.
      set { Set(ref secondName, value, nameof(MiddleName)); }
    }
    /// <summary>
    /// Name
    /// </summary>
    [JsonName("suffix")][DefaultValue(null)][OXColumnID(504)] public string Suffix
    {
      get { return suffix; }
      set { Set(ref suffix, value, nameof(Suffix)); }
    }

    /// <summary>
    /// Email 1
    /// </summary>
    [JsonName("email1")][DefaultValue(null)][OXColumnID(555)] public string Email1
    {
      // Email1, Email2 and Email3 are three unrelated fields. Nothing in these setters checks the
      // address format, so an empty or malformed string is passed to Set as given.
      get { return email1; }
      set { Set(ref email1, value, nameof(Email1)); }
    }

    /// <summary>
    /// Company
    /// </summary>
    [JsonName("company")][DefaultValue(null)] public string Company
    {
      // Company has no OXColumnID attribute. Only thirteen properties in this class carry one: the
      // six name fields, Email1, TelephoneAssistant, Image1URL, NumberOfImages, UserID,
      // DistributionList and NumberOfDistributionList.
      get { return company; }
      set { Set(ref company, value, nameof(Company)); }
    }

    /// <summary>
    /// Street (business)
    /// </summary>
    [JsonName("street_business")][DefaultValue(null)] public string StreetBusiness
    {
      // This starts the business address group of street, postal code, city, country and state.
      // The home and other groups repeat the same five strings with their own fields and keys, and
      // nothing links the three groups.
      get { return streetBusiness; }
      set { Set(ref streetBusiness, value, nameof(StreetBusiness)); }
    }

    /// <summary>
    /// Postal code (business)
    /// </summary>
    [JsonName("postal_code_business")][DefaultValue(null)] public string PostalCodeBusiness
    {
      get { return postalCodeBusiness; }
      set { Set(ref postalCodeBusiness, value, nameof(PostalCodeBusiness)); }
    }

    /// <summary>
    /// City (business)
    /// </summary>
    [JsonName("city_business")][DefaultValue(null)] public string CityBusiness
    {
      get { return cityBusiness; }
      set { Set(ref cityBusiness, value, nameof(CityBusiness)); }
    }

    /// <summary>
    /// Country (business)
    /// </summary>
    [JsonName("country_business")][DefaultValue(null)] public string CountryBusiness
    {
      get { return countryBusiness; }
      set { Set(ref countryBusiness, value, nameof(CountryBusiness)); }
    }

    /// <summary>
    /// State (business)
    /// </summary>
    [JsonName("state_business")][DefaultValue(null)] public string StateBusiness
    {
      get { return stateBusiness; }
      set { Set(ref stateBusiness, value, nameof(StateBusiness)); }
    }

    /// <summary>
    /// Department
    /// </summary>
    [JsonName("department")][DefaultValue(null)] public string Department
    {
      get { return department; }
      set { Set(ref department, value, nameof(Department)); }
    }

    /// <summary>
    /// Business position
    /// </summary>
    [JsonName("position")][DefaultValue(null)] public string Position
    {
      get { return position; }
      set { Set(ref position, value, nameof(Position)); }
    }

    /// <summary>
    /// Room number
    /// </summary>
    [JsonName("room_number")][DefaultValue(null)] public string RoomNumber
    {
      get { return roomNumber; }
      set { Set(ref roomNumber, value, nameof(RoomNumber)); }
    }

    /// <summary>
    /// Number of employees
    /// </summary>
    [JsonName("number_of_employees")][DefaultValue(null)] public string NumberEmployees
    {
      // Despite the name, this holds a string, so a count such as "250" stays text exactly as the
      // JSON delivers it and no parsing happens here. The property, field and key names all differ
      // slightly.
      get { return numberOfEmployees; }
      set { Set(ref numberOfEmployees, value, nameof(NumberEmployees)); }
    }

    /// <summary>
    /// Telephone (business 1)
    /// </summary>
    [JsonName("telephone_business1")][DefaultValue(null)] public string TelephoneBusiness1
    {
      get { return telephoneBusiness1; }
      set { Set(ref telephoneBusiness1, value, nameof(TelephoneBusiness1)); }
    }

    /// <summary>
    /// Fax (business)
    /// </summary>
    [JsonName("fax_business")][DefaultValue(null)] public string FaxBusiness
    {
      get { return faxBusiness; }
      set { Set(ref faxBusiness, value, nameof(FaxBusiness)); }
    }

    /// <summary>
    /// Cellular telephone 1
    /// </summary>
    [JsonName("cellular_telephone1")][DefaultValue(null)] public string CellularTelephone1
    {
      // The backing field is cellularPhone1, while the second mobile number uses
      // cellularTelephone2, so the two fields do not share a naming pattern.
      get { return cellularPhone1; }
      set { Set(ref cellularPhone1, value, nameof(CellularTelephone1)); }
    }

    /// <summary>
    /// Telephone (business 2)
    /// </summary>
    [JsonName("telephone_business2")][DefaultValue(null)] public string TelephoneBusiness2
    {
      get { return telephoneBusiness2; }
      set { Set(ref telephoneBusiness2, value, nameof(TelephoneBusiness2)); }
    }

    /// <summary>
    /// Telephone (company)
    /// </summary>
    [JsonName("telephone_company")][DefaultValue(null)] public string TelephoneCompany
    {
      get { return telephoneCompany; }
      set { Set(ref telephoneCompany, value, nameof(TelephoneCompany)); }
    }

    /// <summary>
    /// URL
    /// </summary>
    [JsonName("url")][DefaultValue(null)] public string URL
    {
      // The URL is kept as a plain string and is never turned into a Uri, so an invalid address is
      // stored without complaint by this setter.
      get { return url; }
      set { Set(ref url, value, nameof(URL)); }
    }

    /// <summary>
    /// Instant messenger
    /// </summary>
    [JsonName("instant_messenger1")][DefaultValue(null)] public string InstantMessenger1
    {
      get { return instantMessenger1; }
      set { Set(ref instantMessenger1, value, nameof(InstantMessenger1)); }
    }

    /// <summary>
    /// Profession
    /// </summary>
    [JsonName("profession")][DefaultValue(null)] public string Profession
    {
      get { return profession; }
      set { Set(ref profession, value, nameof(Profession)); }
    }

    /// <summary>
    /// Birthday
    /// </summary>
    [JsonName("birthday")][DefaultValue(double.MinValue)]
    public double? JsonBirthday
    {
      // Returns the raw nullable double. A new object starts at double.MinValue, from the field
      // initializer, which matches the DefaultValue attribute on this property.
      get { return jsonBirthday; }
      // Writing here bypasses the DateTime conversion, so any double, double.MinValue or null can
      // be stored. The Birthday getter treats both null and double.MinValue as unset.
      set { Set(ref jsonBirthday, value, nameof(JsonBirthday)); }
    }

    /// <summary>
    /// Birthday
    /// </summary>
    [JsonIgnore]
    public DateTime Birthday
    {
      // If the value is null, the first test short-circuits the expression, so .Value is reached
      // only when a number is present that is not double.MinValue. For example, a fresh object
      // holds double.MinValue and reads back DateTime.MinValue; any other stored number is
      // converted by Tools.JsonDateToDateTime.
      get { return JsonBirthday == null || double.MinValue == JsonBirthday ? DateTime.MinValue : Tools.JsonDateToDateTime(JsonBirthday.Value); }
      // Assigning DateTime.MinValue stores null, not double.MinValue. A cleared object and a fresh
      // one therefore hold different raw values but both read back as DateTime.MinValue. Any other
      // date is converted by Tools.DateTimeToJsonDate and then goes through JsonBirthday's setter,
      // so Set receives "JsonBirthday", not "Birthday".
      set { JsonBirthday = DateTime.MinValue == value ? (double?)null : Tools.DateTimeToJsonDate(value); }
    }

    /// <summary>
    /// Nickname
    /// </summary>
    [JsonName("nickname")][DefaultValue(null)] public string Nickname
    {
      // Nickname is kept apart from the name fields and plays no part in DisplayName.
      get { return nickname; }
      set { Set(ref nickname, value, nameof(Nickname)); }
    }

    /// <summary>
    /// Telephone (home 1)
    /// </summary>
    [JsonName("telephone_home1")][DefaultValue(null)] public string TelephoneHome1
    {
      get { return telephoneHome1; }
      set { Set(ref telephoneHome1, value, nameof(TelephoneHome1)); }
    }

    /// <summary>
    /// Telephone (home 2)
    /// </summary>
    [JsonName("telephone_home2")][DefaultValue(null)] public string TelephoneHome2
    {
      get { return telephoneHome2; }
      set { Set(ref telephoneHome2, value, nameof(TelephoneHome2)); }
    }

    /// <summary>
    /// Street (home)
    /// </summary>
    [JsonName("street_home")][DefaultValue(null)] public string StreetHome
    {
      // This is the first field of the home address, which mirrors the business group field for
      // field.
      get { return streetHome; }
      set { Set(ref streetHome, value, nameof(StreetHome)); }
    }

    /// <summary>
    /// Postal code (home)
    /// </summary>
    [JsonName("postal_code_home")][DefaultValue(null)] public string PostalCodeHome
    {
      get { return postalCodeHome; }
      set { Set(ref postalCodeHome, value, nameof(PostalCodeHome)); }
    }

    /// <summary>
    /// City (home)
    /// </summary>
    [JsonName("city_home")][DefaultValue(null)] public string CityHome
    {
      get { return cityHome; }
      set { Set(ref cityHome, value, nameof(CityHome)); }
    }

    /// <summary>
    /// State (home)
    /// </summary>
    [JsonName("state_home")][DefaultValue(null)] public string StateHome
    {
      get { return stateHome; }
      set { Set(ref stateHome, value, nameof(StateHome)); }
    }

    /// <summary>
    /// Country (home)
    /// </summary>
    [JsonName("country_home")][DefaultValue(null)] public string CountryHome
    {
      get { return countryHome; }
      set { Set(ref countryHome, value, nameof(CountryHome)); }
    }

    /// <summary>
    /// Fax (home)
    /// </summary>
    [JsonName("fax_home")][DefaultValue(null)] public string FaxHome
    {
      get { return faxHome; }
      set { Set(ref faxHome, value, nameof(FaxHome)); }
    }

    /// <summary>
    /// Cellular telephone 2
    /// </summary>
    [JsonName("cellular_telephone2")][DefaultValue(null)] public string CellularTelephone2
    {
      // Set receives "CellularTelephone2", which matches both the property and its field, unlike
      // the first mobile number.
      get { return cellularTelephone2; }
      set { Set(ref cellularTelephone2, value, nameof(CellularTelephone2)); }
    }

    /// <summary>
    /// Telephone (ip)
    /// </summary>
    [JsonName("telephone_ip")][DefaultValue(null)] public string TelephoneIP
    {
      get { return telephoneIp; }
      set { Set(ref telephoneIp, value, nameof(TelephoneIP)); }
    }

    /// <summary>
    /// Email 2
    /// </summary>
    [JsonName("email2")][DefaultValue(null)] public string Email2
    {
      get { return email2; }
      set { Set(ref email2, value, nameof(Email2)); }
    }

    /// <summary>
    /// Marital status
    /// </summary>
    [JsonName("marital_status")][DefaultValue(null)] public string MaritalStatus
    {
      get { return maritalStatus; }
      set { Set(ref maritalStatus, value, nameof(MaritalStatus)); }
    }

    /// <summary>
    /// Anniversary
    /// </summary>
    [JsonName("anniversary")][DefaultValue(double.MinValue)]
    public double? JsonAnniversary
    {
      // Like JsonBirthday, this returns the stored nullable double, which starts at
      // double.MinValue.
      get { return jsonAnniversary; }
      // A direct write here may store null or double.MinValue; the Anniversary getter maps both to
      // DateTime.MinValue.
      set { Set(ref jsonAnniversary, value, nameof(JsonAnniversary)); }
    }

    /// <summary>
    /// Anniversary
    /// </summary>
    [JsonIgnore]
    public DateTime Anniversary
    {
      // This is the same mapping as Birthday with the null comparison written the other way round.
      // Null or double.MinValue gives DateTime.MinValue, and any other value goes through
      // Tools.JsonDateToDateTime; .Value is evaluated only after both tests fail.
      get { return null == JsonAnniversary || double.MinValue == JsonAnniversary ? DateTime.MinValue : Tools.JsonDateToDateTime(JsonAnniversary.Value); }
      // DateTime.MinValue clears the value to null. Any other date is converted by
      // Tools.DateTimeToJsonDate and stored through JsonAnniversary, so Set receives
      // "JsonAnniversary".
      set { JsonAnniversary = DateTime.MinValue == value ? (double?)null : Tools.DateTimeToJsonDate(value); }
    }

    /// <summary>
    /// Instant messenger 2
    /// </summary>
    [JsonName("instant_messenger2")][DefaultValue(null)] public string InstantMessenger2
    {
      get { return instantMessenger2; }
      set { Set(ref instantMessenger2, value, nameof(InstantMessenger2)); }
    }

    /// <summary>
    /// Telephone (assistant)
    /// </summary>
    [JsonName("telephone_assistant")][DefaultValue(null)][OXColumnID(568)] public string TelephoneAssistant
    {
      // This is the only telephone property with an OXColumnID attribute; the other phone and fax
      // properties have none.
      get { return telephoneAssistant; }
      set { Set(ref telephoneAssistant, value, nameof(TelephoneAssistant)); }
    }

    /// <summary>
    /// Telephone (pager)
    /// </summary>
    [JsonName("telephone_pager")][DefaultValue(null)] public string TelephonePager
    {
      get { return telephonePager; }
      set { Set(ref telephonePager, value, nameof(TelephonePager)); }
    }

    /// <summary>
    /// Note
    /// </summary>
    [JsonName("note")][DefaultValue(null)] public string Note
    {
      // Note is free text of any length; nothing here trims or limits it.
      get { return note; }
      set { Set(ref note, value, nameof(Note)); }
    }

    /// <summary>
    /// Image 1
    /// </summary>
    [JsonName("image1")][DefaultValue(null)] public string Image1
    {
      // Image1 and Image1URL are separate fields. Setting one leaves the other unchanged, and
      // neither updates NumberOfImages.
      get { return image1; }
      set { Set(ref image1, value, nameof(Image1)); }
    }

    /// <summary>
    /// Image 1 URL
    /// </summary>
    [JsonName("image1_url")][DefaultValue(null)][OXColumnID(606)] public string Image1URL
    {
      // Image1URL carries an OXColumnID attribute, while Image1 does not.
      get { return image1URL; }
      set { Set(ref image1URL, value, nameof(Image1URL)); }
    }

    /// <summary>
    /// Street (other)
    /// </summary>
    [JsonName("street_other")][DefaultValue(null)] public string StreetOther
    {
      // This starts the other address group, with five strings in the same order as the business
      // and home groups.
      get { return streetOther; }
      set { Set(ref streetOther, value, nameof(StreetOther)); }
    }

    /// <summary>
    /// Postal code (other)
    /// </summary>
    [JsonName("postal_code_other")][DefaultValue(null)] public string PostalCodeOther
    {
      get { return postalCodeOther; }
      set { Set(ref postalCodeOther, value, nameof(PostalCodeOther)); }
    }

    /// <summary>
    /// City (other)
    /// </summary>
    [JsonName("city_other")][DefaultValue(null)] public string CityOther
    {
      get { return cityOther; }
      set { Set(ref cityOther, value, nameof(CityOther)); }
    }

    /// <summary>
    /// State (other)
    /// </summary>
    [JsonName("state_other")][DefaultValue(null)] public string StateOther
    {
      get { return stateOther; }
      set { Set(ref stateOther, value, nameof(StateOther)); }
    }

    /// <summary>
    /// Country (other)
    /// </summary>
    [JsonName("country_other")][DefaultValue(null)] public string CountryOther
    {
      get { return countryOther; }
      set { Set(ref countryOther, value, nameof(CountryOther)); }
    }

    /// <summary>
    /// Telephone (other)
    /// </summary>
    [JsonName("telephone_other")][DefaultValue(null)] public string TelephoneOther
    {
      get { return telephoneOther; }
      set { Set(ref telephoneOther, value, nameof(TelephoneOther)); }
    }

    /// <summary>
    /// Fax (other)
    /// </summary>
    [JsonName("fax_other")][DefaultValue(null)] public string FaxOther
    {
      get { return faxOther; }
      set { Set(ref faxOther, value, nameof(FaxOther)); }
    }

    /// <summary>
    /// Email 3
    /// </summary>
    [JsonName("email3")][DefaultValue(null)] public string Email3
    {
      get { return email3; }
      set { Set(ref email3, value, nameof(Email3)); }
    }

    /// <summary>
    /// Telephone (car)
    /// </summary>
    [JsonName("telephone_car")][DefaultValue(null)] public string TelephoneCar
    {
      get { return telephoneCar; }
      set { Set(ref telephoneCar, value, nameof(TelephoneCar)); }
    }

    /// <summary>
    /// Spouse name
    /// </summary>
    [JsonName("spouse_name")][DefaultValue(null)] public string SpouseName
    {
      get { return spouseName; }
      set { Set(ref spouseName, value, nameof(SpouseName)); }
    }

    /// <summary>
    /// Telephone (ttytdd)
    /// </summary>
    [JsonName("telephone_ttytdd")][DefaultValue(null)] public string TelephoneTTYTDD
    {
      // The property keeps the TTYTDD spelling in upper case, which matches the "telephone_ttytdd"
      // key apart from case.
      get { return telephoneTTYTDD; }
      set { Set(ref telephoneTTYTDD, value, nameof(TelephoneTTYTDD)); }
    }

    /// <summary>
    /// Sales volume
    /// </summary>
    [JsonName("sales_volume")][DefaultValue(null)] public string SalesVolume
    {
      // SalesVolume is a string, so a figure with a currency or separators stays as text.
      get { return salesVolume; }
      set { Set(ref salesVolume, value, nameof(SalesVolume)); }
    }

    /// <summary>
    /// Tax ID
    /// </summary>
    [JsonName("tax_id")][DefaultValue(null)] public string TaxID
    {
      get { return taxID; }
      set { Set(ref taxID, value, nameof(TaxID)); }
    }

    /// <summary>
    /// Commercial register
    /// </summary>
    [JsonName("commercial_register")][DefaultValue(null)] public string CommercialRegister
    {
      get { return commercialRegister; }
      set { Set(ref commercialRegister, value, nameof(CommercialRegister)); }
    }

    /// <summary>
    /// Branches
    /// </summary>
    [JsonName("branches")][DefaultValue(null)] public string Branches
    {
      get { return branches; }
      set { Set(ref branches, value, nameof(Branches)); }
    }

    /// <summary>
    /// Manager's name
    /// </summary>
    [JsonName("manager_name")][DefaultValue(null)] public string ManagerName
    {
      get { return managerName; }
      set { Set(ref managerName, value, nameof(ManagerName)); }
    }

    /// <summary>
    /// Assistant name
    /// </summary>
    [JsonName("assistant_name")][DefaultValue(null)] public string AssistentName
    {
      // The property is spelled AssistentName, while its field is assistantName and its JSON key
      // is "assistant_name"; callers must use the property spelling.
      get { return assistantName; }
      // Set receives "AssistentName", the property spelling, rather than the field or key
      // spelling.
      set { Set(ref assistantName, value, nameof(AssistentName)); }
    }

    /// <summary>
    /// Telephone (telex)
    /// </summary>
    [JsonName("telephone_telex")][DefaultValue(null)] public string TelephoneTelex
    {
      get { return telephoneTelex; }
      set { Set(ref telephoneTelex, value, nameof(TelephoneTelex)); }
    }

    /// <summary>
    /// Number of children
    /// </summary>
    [JsonName("number_of_children")][DefaultValue(null)] public string NumberOfChildren
    {
      // NumberOfChildren is a string with null as unset, unlike NumberOfImages and UserID, which
      // are ints with int.MinValue as unset.
      get { return numberOfChildren; }
      set { Set(ref numberOfChildren, value, nameof(NumberOfChildren)); }
    }

    /// <summary>
    /// number of images
    /// </summary>
    [JsonName("number_of_images")][DefaultValue(int.MinValue)][OXColumnID(596)] public int NumberOfImages
    {
      // int.MinValue marks "not set" here, from both the field initializer and the DefaultValue
      // attribute. This keeps 0 as a real count of zero images rather than a missing value.
      get { return numberOfImages; }
      set { Set(ref numberOfImages, value, nameof(NumberOfImages)); }
    }

    /// <summary>
    /// User ID
    /// </summary>
    [JsonName("user_id")][DefaultValue(int.MinValue)][OXColumnID(524)] public int UserID
    {
      // UserID uses the same int.MinValue marker, so 0 is kept as a real ID rather than an unset
      // one.
      get { return userID; }
      set { Set(ref userID, value, nameof(UserID)); }
    }

    /// <summary>
    /// Userfield01
    /// </summary>
    [JsonName("userfield01")][DefaultValue(null)] public string Userfield01
    {
      // Userfield01 to Userfield20 are twenty independent string slots, each with its own key
      // "userfield01" to "userfield20" and its own field. They are not an array, so adding a slot
      // needs a new property and a new field.
      get { return userfield01; }
      set { Set(ref userfield01, value, nameof(Userfield01)); }
    }

    /// <summary>
    /// Userfield02
    /// </summary>
    [JsonName("userfield02")][DefaultValue(null)] public string Userfield02
    {
      get { return userfield02; }
      set { Set(ref userfield02, value, nameof(Userfield02)); }
    }

    /// <summary>
    /// Userfield03
    /// </summary>
    [JsonName("userfield03")][DefaultValue(null)] public string Userfield03
    {
      get { return userfield03; }
      set { Set(ref userfield03, value, nameof(Userfield03)); }
    }

    /// <summary>
    /// Userfield04
    /// </summary>
    [JsonName("userfield04")][DefaultValue(null)] public string Userfield04
    {
      get { return userfield04; }
      set { Set(ref userfield04, value, nameof(Userfield04)); }
    }

    /// <summary>
    /// Userfield05
    /// </summary>
    [JsonName("userfield05")][DefaultValue(null)] public string Userfield05
    {
      get { return userfield05; }
      set { Set(ref userfield05, value, nameof(Userfield05)); }
    }

    /// <summary>
    /// Userfield06
    /// </summary>
    [JsonName("userfield06")][DefaultValue(null)] public string Userfield06
    {
      get { return userfield06; }
      set { Set(ref userfield06, value, nameof(Userfield06)); }
    }

    /// <summary>
    /// Userfield07
    /// </summary>
    [JsonName("userfield07")][DefaultValue(null)] public string Userfield07
    {
      get { return userfield07; }
      set { Set(ref userfield07, value, nameof(Userfield07)); }
    }

    /// <summary>
    /// Userfield08
    /// </summary>
    [JsonName("userfield08")][DefaultValue(null)] public string Userfield08
    {
      get { return userfield08; }
      set { Set(ref userfield08, value, nameof(Userfield08)); }
    }

    /// <summary>
    /// Userfield09
    /// </summary>
    [JsonName("userfield09")][DefaultValue(null)] public string Userfield09
    {
      get { return userfield09; }
      set { Set(ref userfield09, value, nameof(Userfield09)); }
    }

    /// <summary>
    /// Userfield10
    /// </summary>
    [JsonName("userfield10")][DefaultValue(null)] public string Userfield10
    {
      get { return userfield10; }
      set { Set(ref userfield10, value, nameof(Userfield10)); }
    }

    /// <summary>
    /// Userfield11
    /// </summary>
    [JsonName("userfield11")][DefaultValue(null)] public string Userfield11
    {
      get { return userfield11; }
      set { Set(ref userfield11, value, nameof(Userfield11)); }
    }

    /// <summary>
    /// Userfield12
    /// </summary>
    [JsonName("userfield12")][DefaultValue(null)] public string Userfield12
    {
      get { return userfield12; }
      set { Set(ref userfield12, value, nameof(Userfield12)); }
    }

    /// <summary>
    /// Userfield13
    /// </summary>
    [JsonName("userfield13")][DefaultValue(null)] public string Userfield13
    {
      get { return userfield13; }
      set { Set(ref userfield13, value, nameof(Userfield13)); }
    }

    /// <summary>
    /// Userfield14
    /// </summary>
    [JsonName("userfield14")][DefaultValue(null)] public string Userfield14
    {
      get { return userfield14; }
      set { Set(ref userfield14, value, nameof(Userfield14)); }
    }

    /// <summary>
    /// Userfield15
    /// </summary>
    [JsonName("userfield15")][DefaultValue(null)] public string Userfield15
    {
      get { return userfield15; }
      set { Set(ref userfield15, value, nameof(Userfield15)); }
    }

    /// <summary>
    /// Userfield16
    /// </summary>
    [JsonName("userfield16")][DefaultValue(null)] public string Userfield16
    {
      get { return userfield16; }
      set { Set(ref userfield16, value, nameof(Userfield16)); }
    }

    /// <summary>
    /// Userfield17
    /// </summary>
    [JsonName("userfield17")][DefaultValue(null)] public string Userfield17
    {
      get { return userfield17; }
      set { Set(ref userfield17, value, nameof(Userfield17)); }
    }

    /// <summary>
    /// Userfield18
    /// </summary>
    [JsonName("userfield18")][DefaultValue(null)] public string Userfield18
    {
      get { return userfield18; }
      set { Set(ref userfield18, value, nameof(Userfield18)); }
    }

    /// <summary>
    /// Userfield19
    /// </summary>
    [JsonName("userfield19")][DefaultValue(null)] public string Userfield19
    {
      get { return userfield19; }
      set { Set(ref userfield19, value, nameof(Userfield19)); }
    }

    /// <summary>
    /// Userfield20
    /// </summary>
    [JsonName("userfield20")][DefaultValue(null)] public string Userfield20
    {
      // This is the last of the twenty user fields and follows the same pattern as the others.
      get { return userfield20; }
      set { Set(ref userfield20, value, nameof(Userfield20)); }
    }
    /// <summary>
    /// Distribution list
    /// </summary>
    [JsonName("distribution_list")][DefaultValue(null)][OXColumnID(592)] public DistributionListMember[] DistributionList
    {
      // Returns the stored array reference itself, so a caller who replaces an element changes
      // this object's list without any call to Set.
      get { return distributionList; }
      // The array is passed to Set as given, and null means no list. Nothing here copies the array
      // or checks its elements.
      set { Set(ref distributionList, value, nameof(DistributionList)); }
    }

    /// <summary>
    /// Number of distribution lists
    /// </summary>
    [JsonName("number_of_distribution_list")][DefaultValue(int.MinValue)][OXColumnID(594)] public int NumberOfDistributionList
    {
      // This count is a separate int and is not derived from DistributionList; nothing here keeps
      // it equal to the array's Length, and int.MinValue marks it unset.
      get { return numberOfDistributionList; }
      set { Set(ref numberOfDistributionList, value, nameof(NumberOfDistributionList)); }
    }
#pragma warning restore 649
    #endregion

    #region Private backend variables

    /// <summary>
    /// Every backing field is marked JsonIgnore, so only the public properties carry these values
    /// in JSON, under their JsonName keys. The explicit null here matches the DefaultValue(null) on
    /// the property.
    /// </summary>
    [JsonIgnore] private string title = null;
    [JsonIgnore] private string lastName = null;
    [JsonIgnore] private string firstName = null;
    [JsonIgnore] private string displayName = null;
    /// <summary>
    /// secondName backs MiddleName; the field name follows the JSON key "second_name" rather than
    /// the property name.
    /// </summary>
    [JsonIgnore] private string secondName = null;
    [JsonIgnore] private string suffix = null;
    [JsonIgnore] private string email1 = null;
    [JsonIgnore] private string company = null;
    [JsonIgnore] private string streetBusiness = null;
    [JsonIgnore] private string postalCodeBusiness = null;
    [JsonIgnore] private string cityBusiness = null;
    [JsonIgnore] private string countryBusiness = null;
    [JsonIgnore] private string stateBusiness = null;
    [JsonIgnore] private string department = null;
    [JsonIgnore] private string position = null;
    [JsonIgnore] private string roomNumber = null;
    [JsonIgnore] private string numberOfEmployees = null;
    [JsonIgnore] private string telephoneBusiness1 = null;
    [JsonIgnore] private string faxBusiness = null;
    /// <summary>
    /// cellularPhone1 backs CellularTelephone1.
    /// </summary>
    [JsonIgnore] private string cellularPhone1 = null;
    [JsonIgnore] private string telephoneBusiness2 = null;
    [JsonIgnore] private string telephoneCompany = null;
    [JsonIgnore] private string url = null;
    [JsonIgnore] private string instantMessenger1 = null;
    [JsonIgnore] private string profession = null;
    /// <summary>
    /// The field starts at double.MinValue rather than null, so a fresh object and one whose
    /// Birthday was set to DateTime.MinValue hold different raw values.
    /// </summary>
    [JsonIgnore] private double? jsonBirthday = double.MinValue;
    [JsonIgnore] private string nickname = null;
    [JsonIgnore] private string telephoneHome1 = null;
    [JsonIgnore] private string telephoneHome2 = null;
    [JsonIgnore] private string streetHome = null;
    [JsonIgnore] private string postalCodeHome = null;
    [JsonIgnore] private string cityHome = null;
    [JsonIgnore] private string stateHome = null;
    [JsonIgnore] private string countryHome = null;
    [JsonIgnore] private string faxHome = null;
    [JsonIgnore] private string cellularTelephone2 = null;
    [JsonIgnore] private string telephoneIp = null;
    [JsonIgnore] private string email2 = null;
    [JsonIgnore] private string maritalStatus = null;
    /// <summary>
    /// The same double.MinValue start as jsonBirthday applies here, with the same difference from
    /// the null that a cleared Anniversary stores.
    /// </summary>
    [JsonIgnore] private double? jsonAnniversary = double.MinValue;
    [JsonIgnore] private string instantMessenger2 = null;
    [JsonIgnore] private string telephoneAssistant = null;
    [JsonIgnore] private string telephonePager = null;
    [JsonIgnore] private string note = null;
    [JsonIgnore] private string image1 = null;
    [JsonIgnore] private string image1URL = null;
    [JsonIgnore] private string streetOther = null;
    [JsonIgnore] private string postalCodeOther = null;
    [JsonIgnore] private string cityOther = null;
    [JsonIgnore] private string stateOther = null;
    [JsonIgnore] private string countryOther = null;
    [JsonIgnore] private string telephoneOther = null;
    [JsonIgnore] private string faxOther = null;
    [JsonIgnore] private string email3 = null;
    [JsonIgnore] private string telephoneCar = null;
    [JsonIgnore] private string spouseName = null;
    [JsonIgnore] private string telephoneTTYTDD = null;
    [JsonIgnore] private string salesVolume = null;
    [JsonIgnore] private string taxID = null;
    [JsonIgnore] private string commercialRegister = null;
    [JsonIgnore] private string branches = null;
    [JsonIgnore] private string managerName = null;
    /// <summary>
    /// assistantName backs the property spelled AssistentName.
    /// </summary>
    [JsonIgnore] private string assistantName = null;
    [JsonIgnore] private string telephoneTelex = null;
    [JsonIgnore] private string numberOfChildren = null;
    /// <summary>
    /// This starts at int.MinValue to match the DefaultValue attribute, so an untouched object
    /// reports no count rather than zero.
    /// </summary>
    [JsonIgnore] private int numberOfImages = int.MinValue;
    /// <summary>
    /// The int.MinValue start marks the user ID as unset, matching the property's DefaultValue.
    /// </summary>
    [JsonIgnore] private int userID = int.MinValue;
    [JsonIgnore] private string userfield01 = null;
    [JsonIgnore] private string userfield02 = null;
    [JsonIgnore] private string userfield03 = null;
    [JsonIgnore] private string userfield04 = null;
    [JsonIgnore] private string userfield05 = null;
    [JsonIgnore] private string userfield06 = null;
    [JsonIgnore] private string userfield07 = null;
    [JsonIgnore] private string userfield08 = null;
    [JsonIgnore] private string userfield09 = null;
    [JsonIgnore] private string userfield10 = null;
    [JsonIgnore] private string userfield11 = null;
    [JsonIgnore] private string userfield12 = null;
    [JsonIgnore] private string userfield13 = null;
    [JsonIgnore] private string userfield14 = null;
    [JsonIgnore] private string userfield15 = null;
    [JsonIgnore] private string userfield16 = null;
    [JsonIgnore] private string userfield17 = null;
    [JsonIgnore] private string userfield18 = null;
    [JsonIgnore] private string userfield19 = null;
    [JsonIgnore] private string userfield20 = null;
    /// <summary>
    /// The list starts as null, meaning no members, not an empty array.
    /// </summary>
    [JsonIgnore] private DistributionListMember[] distributionList = null;
    /// <summary>
    /// The count starts at int.MinValue independently of the null list above, so both read as unset
    /// on a fresh object.
    /// </summary>
    [JsonIgnore] private int numberOfDistributionList = int.MinValue;
    #endregion

    /// <summary>
    /// The constructor is protected and the class is abstract, so only derived types can create
    /// instances; T must be a class with a parameterless constructor, as the base type requires.
    /// </summary>
    protected ContactData() 
    {
    }
  }
}
