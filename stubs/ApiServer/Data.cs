// Backend stand-in: a plain replacement for the real MellaTec API server, which cannot be had here.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ApiServer;

public class Db
{
    public List<Lang> Languages; public List<Country> Countries; public List<Brand> Brands; public List<User> Users;
    public Dictionary<string, JsonArray> Trees; public List<Doc> Documents; public List<Note> Notifications;
    public Dictionary<string, string[]> About, Help;
    public List<Game> Games; public List<Named> Restaurants, QuizCategories; public List<Title> Titles;
    public List<Avatar> Avatars; public List<Ach> Achievements; public List<Player> Players; public List<Chal> Challenges;

    public static Db Load(string file)
    {
        var db = JsonSerializer.Deserialize<Db>(File.ReadAllText(file), Server.Json);
        var now = DateTimeOffset.UtcNow;
        foreach (var n in db.Notifications) { n.ScheduledOn = now.AddDays(-n.ScheduledDaysAgo); n.ReadOn = n.ReadDaysAgo is double r ? now.AddDays(-r) : null; }
        foreach (var u in db.Players.SelectMany(p => p.Unlocked)) u.Date = now.AddDays(-u.DaysAgo);
        foreach (var t in db.Trees.Values) Norm(t);
        return db;
    }

    // Fills in what the data leaves out of a category: sequence, type and empty lists.
    static void Norm(JsonArray a)
    {
        int i = 0;
        foreach (var o in a.Select(n => n.AsObject()))
        {
            i++; o["Sequence"] ??= i; o["Type"] ??= "Category"; o["DocumentIds"] ??= new JsonArray(); o["Categories"] ??= new JsonArray();
            Norm(o["Categories"].AsArray());
        }
    }
}

public class Lang { public int Id; public string Code, Name; }
public class Country { public int Id; public string Code, Name; public int[] Languages; }
public class Brand { public int BusinessUnitId, CountryId; public string BusinessUnitName; public JsonObject Theme; public string Key => $"{BusinessUnitId}-{CountryId}"; }
public class User { public string Id, UserName, FullName, Email, Password, Nickname, DefaultBrand; public int? LanguageId; public List<string> Brands = new(), Devices = new(); }
public class Doc { public int Id; public string Name, Type, Text; }
public class Note
{
    public int Id; public string UserId, Brand, Title, Body, ImageUrl, UrlContent, UrlDescription, Priority, Provider;
    public double ScheduledDaysAgo; public double? ReadDaysAgo; public DateTimeOffset ScheduledOn; public DateTimeOffset? ReadOn;
}
public class Game { public int Id, BotLimit; public string Brand; public bool IsActive; }
public class Named { public int Id; public string Name, ImageUrl; }
public class Title { public int Id, MinPoints; public string Name; }
public class Avatar { public int Id; public string ImageUrl, Type; }
public class Ach { public int Id, GameId, Type, Points; public string Name; public int? SpecialValue; }
public class Unlock { public int Id; public double DaysAgo; public bool IsNew; public DateTimeOffset Date; }
public class Player { public string UserId; public int GameId, Points; public int? AvatarId, RestaurantId; public List<Unlock> Unlocked = new(); }
public class Round { public int C; public string By; }
public class Chal { public int Id, GameId, CurrentRound = 1; public string[] Users; public int[] Scores = [0, 0]; public string Status, Turn; public List<Round> Rounds = new(); }
