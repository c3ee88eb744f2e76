/*
 * Represents one known player name, written to and read from XML as a user element carrying only a
 * name attribute; the password and membership id are kept in memory only.
 */
using System.Xml;
using System.Xml.Serialization;

namespace WordClick.Model
{
	public class User
	{
        /// <summary>
        /// userName_MYSELF is the same text Settings uses as its default opponent name.
        /// </summary>
        public const string userName_MYSELF = "--MYSELF--";
        public const string userName_ANYONE = "--ANYONE--";

		private string userNameM = "";
		public string userName
		{
			get{return userNameM;}
			set{userNameM = value;}
		}

		private string passwordM = "";
		private string membershipIdM = "";

		public string password
		{
			get{return passwordM;}
		}

		public User(string userName, string membershipId)
		{
			userNameM = userName;
			membershipIdM = membershipId;
		}

		public User()
		{
		}

		public void setUserNamePw(string userName, string password)
		{
			userNameM = userName;
			passwordM = password;
			
		}

		//Logon, when user changes
		public void logon()
		{
		}

		public void writeToXml(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("user");
			xmlWriter.WriteAttributeString("name", userNameM);
			
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Expects the reader positioned on a user element, as Users.readFromXml leaves it.
		/// </summary>
		public void readFromXml(XmlReader xmlReader)
		{
			xmlReader.MoveToAttribute("name");
			userNameM = xmlReader.Value;
		}


	}

}
