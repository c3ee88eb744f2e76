/*
 * Keeps the list of known players and round-trips it through XML as a users element holding one
 * user element per entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;


namespace WordClick.Model
{
	public class Users
	{
		private List<User> usersM = new List<User>();

		public List<User> users
		{
			get{return usersM;}
		}

		public Users()
		{
		}

		/// <summary>
		/// Returns the index of the first user with an exactly matching name, or -1 if none; an
		/// empty list also gives -1 because the counter equals Count at once.
		/// </summary>
		public int getIndexOfUser(string username)
		{
			int counter=0;
			foreach(User user in usersM)
			{
				if(user.userName == username)
				{
					break;
				}
				counter ++;
			}
			if(counter == usersM.Count){counter = -1;} // not found
			return counter;
		}

		public List<string> getUsernames()
		{
			List<string> usernames = new List<string>();
			foreach(User user in users)
			{
				usernames.Add(user.userName);
			}
			return usernames;
		}


		public void writeToXml(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("users");

			foreach(User user in usersM)
			{
				user.writeToXml(xmlWriter);
			}

			xmlWriter.WriteEndElement();
		}
		
		public void readFromXml(XmlReader xmlReader)
		{
			xmlReader.ReadToFollowing("users");
	

			// Each user found is appended to whatever the list already holds.
			while (xmlReader.ReadToFollowing("user"))
			{
				User user = new User();
				user.readFromXml(xmlReader);
				usersM.Add(user);
			}

		}
	}
}
