using Microsoft.WindowsAzure.MobileServices;

using Newtonsoft.Json;

namespace GroupDiscount
{
	/// <summary>
	/// TodoItem is a domain-level, platform-agnostic client side data type that represents a todo experience
	/// item within the PhotoTestV2Shared sample application. This type is system tracked.
	/// </summary>
	public class TodoItem
	{
		string id;
		string name;
		bool done;

		/// <summary>
		/// The wire names here differ from the property names (text, complete).
		/// </summary>
		[JsonProperty(PropertyName = "id")]
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		[JsonProperty(PropertyName = "text")]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		[JsonProperty(PropertyName = "complete")]
		public bool Done
		{
			get { return done; }
			set { done = value; }
		}

		/// <summary>
		/// The client sends this server-maintained version back on update, so the table can reject
		/// changes made against an older copy.
		/// </summary>
		[Version]
		public string Version { get; set; }
	}
}
