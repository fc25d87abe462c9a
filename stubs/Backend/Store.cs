// Stand-in for the app's backend data store: the in-memory tables behind every api/ route and hub,
// filled from SeedData.json, with the rule that pools interests into groups.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GroupDiscount.Backend
{
    public class AttractionTypeRow
    {
        public int AttractionTypeID { get; set; }
        [JsonPropertyName("AttractionType")] public string Name { get; set; }
    }

    public class Attraction
    {
        public int AttractionID { get; set; }
        public string Name { get; set; }
        public int AttractionTypeID { get; set; }
        public int MinimumNumber { get; set; }
        public string Description { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public float NormalPrice { get; set; }
        public float GroupPrice { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public byte[] Image { get; set; }
        public string Website { get; set; }
        public bool CanBuyAtBooth { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public Attraction WithoutImage() { var a = (Attraction)MemberwiseClone(); a.Image = null; return a; }
    }

    public class User
    {
        public string UserID { get; set; }
        public string Name { get; set; }
        public string ImageName { get; set; }
        public int TypeID { get; set; }
        public bool Banned { get; set; }
    }

    public class Interest
    {
        public int Seq;
        public string UserID;
        public int AttractionID;
        public int OurNumberOfPeople;
        public DateTime StartDate, EndDate;
        public string GroupID;          // null while unmatched
        public bool Voted, Vote;        // this member's vote on the group's current proposal
    }

    public class ChatMessage
    {
        public string Username { get; set; }
        public string Message { get; set; }
        public string userID { get; set; }
        public string groupID { get; set; }
    }

    public class Group
    {
        public int GroupID;
        public int AttractionID;
        public List<ChatMessage> Messages = new();
        public DateTime ProposedDate, AgreedDate;   // UTC; default = none
        public string ProposalText;                 // the date string as the proposer sent it
        public int ProposalNo;
        [JsonIgnore] public Timer Expiry;
    }

    public class Store
    {
        class Seed { public List<AttractionTypeRow> AttractionTypes { get; set; } public List<Attraction> Attractions { get; set; } public List<User> Users { get; set; } }

        public List<AttractionTypeRow> AttractionTypes = new();
        public List<Attraction> Attractions = new();
        public List<User> Users = new();
        public Dictionary<string, byte[]> Images = new();
        public List<Interest> Interests = new();
        public List<Group> Groups = new();
        public Dictionary<string, JsonObject> Installations = new();
        public Dictionary<string, List<JsonObject>> Tables = new(StringComparer.OrdinalIgnoreCase);
        [JsonInclude] int nextSeq = 1, nextGroup = 1;

        /// <summary>How the store is kept in the data folder: every field, into the tables as they are made.</summary>
        public static readonly JsonSerializerOptions FileJson = new() { IncludeFields = true, PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate };
        public static Store Read(string file) => JsonSerializer.Deserialize<Store>(File.ReadAllBytes(file), FileJson);

        public static Store Load()
        {
            var file = Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location) ?? ".", "SeedData.json");
            using var s = File.Exists(file) ? File.OpenRead(file)
                : typeof(Store).Assembly.GetManifestResourceStream("GroupDiscount.Backend.SeedData.json");
            var seed = JsonSerializer.Deserialize<Seed>(s);
            return new Store { AttractionTypes = seed.AttractionTypes, Attractions = seed.Attractions, Users = seed.Users };
        }

        public Attraction Attraction(int id) => Attractions.FirstOrDefault(a => a.AttractionID == id);
        public User User(string id) => Users.FirstOrDefault(u => u.UserID == id);
        public Group Group(string id) => Groups.FirstOrDefault(g => g.GroupID.ToString() == id);
        public List<Interest> Members(Group g) => Interests.Where(i => i.GroupID == g.GroupID.ToString()).ToList();

        public Interest AddInterest(string userID, int attractionID, int people, DateTime from, DateTime to)
        {
            var i = new Interest { Seq = nextSeq++, UserID = userID, AttractionID = attractionID, OurNumberOfPeople = people, StartDate = from, EndDate = to };
            Interests.Add(i);
            return i;
        }

        // The pool of an unmatched interest: it and, in order of registration, every other user's unmatched
        // interest in the same attraction whose dates overlap the days the pool so far has in common.
        public List<Interest> Pool(Interest x)
        {
            var pool = new List<Interest> { x };
            DateTime from = x.StartDate, to = x.EndDate;
            foreach (var o in Interests.Where(o => o.GroupID == null && o.AttractionID == x.AttractionID).OrderBy(o => o.Seq))
                if (!pool.Any(p => p.UserID == o.UserID) && o.StartDate <= to && o.EndDate >= from)
                {
                    pool.Add(o);
                    if (o.StartDate > from) from = o.StartDate;
                    if (o.EndDate < to) to = o.EndDate;
                }
            return pool;
        }

        public int Total(Interest i) => i.GroupID == null ? Pool(i).Sum(p => p.OurNumberOfPeople)
            : Interests.Where(p => p.GroupID == i.GroupID).Sum(p => p.OurNumberOfPeople);

        // Turns the interest's pool into a group once its party sizes reach the attraction's minimum.
        public Group TryMatch(Interest x)
        {
            var pool = Pool(x);
            var a = Attraction(x.AttractionID);
            if (a == null || pool.Sum(p => p.OurNumberOfPeople) < a.MinimumNumber) return null;
            var g = new Group { GroupID = nextGroup++, AttractionID = a.AttractionID };
            Groups.Add(g);
            foreach (var p in pool) p.GroupID = g.GroupID.ToString();
            Hubs.Post(this, g, $"Group formed for {a.Name}: {pool.Sum(p => p.OurNumberOfPeople)} people from {pool.Count} members. Say hello!");
            return g;
        }

        public void Clear()
        {
            foreach (var g in Groups) g.Expiry?.Dispose();
        }
    }
}
