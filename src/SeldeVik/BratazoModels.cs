/*
 * Plain data classes, all deriving from BratazoObject, that hold users, their credentials,
 * supported causes and games, settings, achievements and news items. Apart from Credentials they
 * are field containers with no logic. UserSummary repeats User's fields and adds support entries,
 * settings and achievements. Credentials alone has behaviour: toDict maps its fields to keys
 * chosen by its type, and toString serializes that map to JSON.
 */
using System;
using System.Collections.Generic;
using SeldeVik;
using UnityEngine;

namespace SeldeVik
{
	public class EventResult : BratazoObject
	{
		public List<Dictionary<string,object>> events;
	}

	public class Credentials : BratazoObject
	{
		public string type;		// "emailPwd" or "external"  
		public string authority;
		public string identity;
		public string secret;

		/// <summary>
		/// Builds the key map by type. For "external", authority, identity and secret keep their
		/// own names. For "emailPwd", identity is written as "email" and secret as "password". Any
		/// other type, including null, gives a map holding only "type".
		/// </summary>
		public Dictionary<string,object> toDict() {
			Dictionary<string,object> dict = new Dictionary<string,object>();
			dict ["type"] = this.type;
			if (this.type == "external") 
			{		
				dict ["authority"] = this.authority;
				dict ["identity"] = this.identity;
				dict ["secret"] = this.secret;
			}
			else if (this.type == "emailPwd") 
			{
				dict ["email"] = this.identity;
				dict ["password"] = this.secret;
			}
			return dict;
		}

		/// <summary>
		/// Serializes the toDict map with MiniJSON, so the JSON keys depend on type; for example,
		/// an emailPwd credential gives an object with type, email and password.
		/// </summary>
		public string toString() {
			return MiniJSON.Json.Serialize(this.toDict());
		}
	}

	public class CredentialsEmailPassword : BratazoObject
	{
		public string email;
		public string password;
	}

	public class CredentialsAnonymous : BratazoObject
	{
		public string identity;
		public string secret;
	}

	public class User : BratazoObject
	{
		public string userId;
		public string userName;
		public int kp;
		public List<string> games;
		public List<string> friends;
		public List<string> causes;
		public List<Credentials> credentials;
	}

	public class UserSupport : BratazoObject
	{
		public string userId;
		public string causeId;
		public string gameId;
		public Cause cause;
		public Game game;
		public int kp;
	}

	public class UserSettings : BratazoObject
	{
		public Dictionary<string,System.Object> settings;
	}

	public class UserAchievement : BratazoObject
	{
		private string causeId;
		private string gameId;
		private string achtpId;
		private string achievementType;
		private string achievementIcon;

		public UserAchievement()
		{
		}
	}

	public class UserSummary : BratazoObject
	{
		public string userId;
		public string userName;
		public int kp;
		public List<string> games;
		public List<string> friends;
		public List<string> causes;
		public List<Credentials> credentials;
		public List<UserSupport> support;
		public UserSettings settings;
		public List<UserAchievement> achievements;
	}

	public class Cause : BratazoObject
	{
		public string causeId;
		public string image;
		public string name;
		public Description description;
	}

	public class Game : BratazoObject
	{
		public string gameId;
		public string image;
		public string name;
		public Description description;
	}

	public class ImageRef : BratazoObject
	{
		public string type;
		public string url;
	}

	public class EntityRef : BratazoObject
	{
		public string type;
		public string id;
	}

	public class NewsItem : BratazoObject
	{
		public string itemId;
		public string title;
		public string subheader;
		public string timePosted;
		public string timeExpires;
		public ImageRef image;
		public EntityRef origin;
	}
}
