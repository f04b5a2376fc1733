// The stand-in for the vault server, which can't be had here: a small ASP.NET Core app that keeps
// everything in memory, seeded at start from seed.json beside it. It serves the routes that the
// module's client (src/SABClientNSwag/Client.cs) calls and no others.
using System.Security.Cryptography;
using System.Text.Json;

VaultServer.Create(args).Run();

public static class VaultServer
{
	/// <summary>An error reply: its status and message, written as plain text.</summary>
	class Fail(int status, string message) : Exception(message)
	{
		public int Status { get; } = status;
	}

	public class User
	{
		public string Name { get; set; }
		public string Password { get; set; }
		public string AccessCode { get; set; }
		public string TwoFactorCode { get; set; }
	}

	public class Session
	{
		public User User { get; set; }
		public bool Authenticated { get; set; }
	}

	public class Box
	{
		public long? Id { get; set; }
		public string Name { get; set; }
		public long? ParentId { get; set; }
		public string Type { get; set; }
		public string Creator { get; set; }
		public Dictionary<string, List<string>> Grants { get; set; } = new();
	}

	public record Rec
	{
		public long? Id { get; set; }
		public long? BoxId { get; set; }
		public string Template { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string Note { get; set; }
		public string LoginName { get; set; }
		public string Password { get; set; }
		public string PasswordRe { get; set; }
		public string ServerAddress { get; set; }
		public string Site { get; set; }
		public string FileName { get; set; }
		public string Launcher { get; set; }
		public List<string> Tags { get; set; }
		public Dictionary<string, string> Attributes { get; set; }
	}

	public class Ticket
	{
		public string Name { get; set; }
		public long BoxId { get; set; }
		public string Platform { get; set; }
	}

	public class Requirements
	{
		public int MinLength { get; set; }
		public int MinDigits { get; set; }
		public int MinLower { get; set; }
		public int MinUpper { get; set; }
		public int MinSpecial { get; set; }
		public int MinEntropy { get; set; }
		public bool UseDigits { get; set; }
		public bool UseLower { get; set; }
		public bool UseUpper { get; set; }
		public bool UseSpecial { get; set; }
		public string IncludeChars { get; set; }
		public string ExcludeChars { get; set; }
	}

	static readonly Requirements LoginPolicy = new() { MinLength = 16, MinDigits = 2, MinLower = 2, MinUpper = 2, MinSpecial = 2, UseDigits = true, UseLower = true, UseUpper = true, UseSpecial = true };
	static readonly Requirements AccessCodePolicy = new() { MinLength = 6, UseDigits = true };

	/// <summary>
	/// A random password with the minimum counts of each class, the rest from the classes switched
	/// on and the characters to include, none to exclude, long enough for MinEntropy bits.
	/// </summary>
	static string Generate(Requirements q)
	{
		string Allowed(string chars) => new string(chars.Distinct().Where(c => !(q.ExcludeChars ?? "").Contains(c)).ToArray());
		string digits = Allowed(q.UseDigits ? "0123456789" : ""), lower = Allowed(q.UseLower ? "abcdefghijklmnopqrstuvwxyz" : "");
		string upper = Allowed(q.UseUpper ? "ABCDEFGHIJKLMNOPQRSTUVWXYZ" : ""), special = Allowed(q.UseSpecial ? "!#$%&*+-=?@_~" : "");
		string pool = Allowed(digits + lower + upper + special + q.IncludeChars);
		var chars = new List<char>();
		void Add(string from, int count)
		{
			if (count > 0 && from.Length == 0)
				throw new Fail(400, "The requirements leave no characters to choose from");
			for (int i = 0; i < count; i++)
				chars.Add(from[RandomNumberGenerator.GetInt32(from.Length)]);
		}
		Add(digits, q.MinDigits);
		Add(lower, q.MinLower);
		Add(upper, q.MinUpper);
		Add(special, q.MinSpecial);
		int length = Math.Max(q.MinLength, pool.Length > 1 ? (int)Math.Ceiling(q.MinEntropy / Math.Log2(pool.Length)) : 0);
		Add(pool, length - chars.Count);
		return new string(chars.OrderBy(c => RandomNumberGenerator.GetInt32(int.MaxValue)).ToArray());
	}

	public class Seed
	{
		public List<User> Users { get; set; }
		public List<Box> Boxes { get; set; }
		public List<Rec> Records { get; set; }
		public List<Ticket> Tickets { get; set; }
	}

	/// <summary>A record's secret data is its password and its attributes named "sec-...".</summary>
	static bool IsSecret(string attribute) => attribute.StartsWith("sec-");

	/// <summary>The record with the secret data of another (none for null).</summary>
	static Rec WithSecretsOf(Rec r, Rec from) => r with
	{
		Password = from?.Password,
		PasswordRe = from?.PasswordRe,
		Attributes = (r.Attributes ?? new()).Where(a => !IsSecret(a.Key)).Concat((from?.Attributes ?? new()).Where(a => IsSecret(a.Key))).ToDictionary(),
	};

	static void CheckPasswords(Rec r)
	{
		if (r.PasswordRe != null && r.PasswordRe != r.Password)
			throw new Fail(400, "Password and PasswordRe differ");
	}

	/// <summary>Listens where --urls says, by default on http://127.0.0.1:5080.</summary>
	public static WebApplication Create(string[] args)
	{
		var builder = WebApplication.CreateBuilder(args);
		if (builder.Configuration["urls"] == null)
			builder.WebHost.UseUrls("http://127.0.0.1:5080");
		var app = builder.Build();
		var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), JsonSerializerOptions.Web);
		var sessions = new Dictionary<string, Session>();
		var files = new Dictionary<(long, string), (string Name, byte[] Data)>();
		var boxes = seed.Boxes;
		var records = seed.Records;
		long next = boxes.Select(b => b.Id.Value).Concat(records.Select(r => r.Id.Value)).Max();
		var gate = new SemaphoreSlim(1);

		// One request at a time; a Fail becomes its status with its message.
		app.Use(async (ctx, next) =>
		{
			await gate.WaitAsync();
			try { await next(); }
			catch (Fail f)
			{
				ctx.Response.StatusCode = f.Status;
				await ctx.Response.WriteAsync(f.Message);
			}
			finally { gate.Release(); }
		});

		// The session of the request's cookie, opened on first use.
		Session SessionOf(HttpContext ctx)
		{
			if (!ctx.Request.Cookies.TryGetValue("session", out var id) || !sessions.ContainsKey(id))
			{
				id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
				sessions[id] = new Session();
				ctx.Response.Cookies.Append("session", id);
			}
			return sessions[id];
		}

		User Me(HttpContext ctx) => SessionOf(ctx) is { Authenticated: true } s ? s.User : throw new Fail(401, "Not logged in");

		// Whether the request carries the user's access code; a wrong one, or none where one is
		// required, fails.
		bool Code(HttpContext ctx, User user, bool required)
		{
			string code = ctx.Request.Headers["X-Access-Code"];
			if (code == null && !required)
				return false;
			if (code != user.AccessCode)
				throw new Fail(403, code == null ? "An access code is required" : "Wrong access code");
			return true;
		}

		// A box is open to its creator and to the users the seed grants rights in it.
		bool Sees(Box b, User u) => b.Creator == u.Name || b.Grants.ContainsKey(u.Name);
		Box BoxOf(long id, User u) => boxes.FirstOrDefault(b => b.Id == id && Sees(b, u)) ?? throw new Fail(404, $"No safe box {id}");
		Rec RecOf(long id, User u) => records.FirstOrDefault(r => r.Id == id && boxes.Any(b => b.Id == r.BoxId && Sees(b, u))) ?? throw new Fail(404, $"No record {id}");

		// The record, for a route of its secret data, which needs the access code.
		Rec SecretRecOf(HttpContext ctx, long id)
		{
			var me = Me(ctx);
			var rec = RecOf(id, me);
			Code(ctx, me, true);
			return rec;
		}

		object Status(Session s) => new { authenticated = s.Authenticated };

		app.MapPost("/api/login", (HttpContext ctx, JsonElement body) =>
		{
			var session = SessionOf(ctx);
			var user = seed.Users.FirstOrDefault(u => u.Name == body.GetProperty("username").GetString() && u.Password == body.GetProperty("password").GetString())
				?? throw new Fail(401, "Wrong user name or password");
			session.User = user;
			session.Authenticated = user.TwoFactorCode == null;
			return Status(session);
		});
		app.MapPost("/api/login/2fa", (HttpContext ctx, JsonElement body) =>
		{
			var session = SessionOf(ctx);
			if (session.User?.TwoFactorCode == null || body.GetProperty("code").GetString() != session.User.TwoFactorCode)
				throw new Fail(401, "Wrong two-factor code");
			session.Authenticated = true;
			return Status(session);
		});
		app.MapGet("/api/login", (HttpContext ctx) => Status(SessionOf(ctx)));
		app.MapPost("/api/logout", (HttpContext ctx) =>
		{
			var session = SessionOf(ctx);
			session.User = null;
			session.Authenticated = false;
		});

		object NewBox(HttpContext ctx, Box box, long parentId)
		{
			var me = Me(ctx);
			Code(ctx, me, true);
			box.Id = ++next;
			box.ParentId = parentId;
			box.Creator = me.Name;
			box.Grants = new();
			boxes.Add(box);
			return new { id = box.Id };
		}

		void DeleteBox(Box box)
		{
			foreach (var child in boxes.Where(b => b.ParentId == box.Id).ToList())
				DeleteBox(child);
			boxes.Remove(box);
			records.RemoveAll(r => r.BoxId == box.Id);
		}

		// Lists are made before the reply starts, so that a Fail still sets its status.
		object Children(HttpContext ctx, long parentId)
		{
			var me = Me(ctx);
			return new { safeboxes = boxes.Where(b => b.ParentId == parentId && Sees(b, me)).ToList() };
		}

		app.MapGet("/api/safeboxes", (HttpContext ctx) => Children(ctx, 0));
		app.MapGet("/api/safeboxes/{id}/children", (HttpContext ctx, long id) => Children(ctx, BoxOf(id, Me(ctx)).Id.Value));
		app.MapGet("/api/safeboxes/{id}", (HttpContext ctx, long id) => new { safebox = BoxOf(id, Me(ctx)) });
		app.MapGet("/api/safeboxes/{id}/permissions", (HttpContext ctx, long id) =>
		{
			var box = BoxOf(id, Me(ctx));
			var creator = new { user = box.Creator, rights = new List<string> { "read", "write", "manage" } };
			return new { permissions = box.Grants.Select(g => new { user = g.Key, rights = g.Value }).Prepend(creator).ToList() };
		});
		app.MapPost("/api/safeboxes", (HttpContext ctx, Box box) => NewBox(ctx, box, 0));
		app.MapPost("/api/safeboxes/{id}/children", (HttpContext ctx, Box box, long id) => NewBox(ctx, box, BoxOf(id, Me(ctx)).Id.Value));
		app.MapDelete("/api/safeboxes/{id}", (HttpContext ctx, long id) => DeleteBox(BoxOf(id, Me(ctx))));

		app.MapGet("/api/safeboxes/{id}/records", (HttpContext ctx, long id) =>
		{
			var box = BoxOf(id, Me(ctx));
			return new { records = records.Where(r => r.BoxId == box.Id).Select(r => WithSecretsOf(r, null)).ToList() };
		});
		app.MapGet("/api/records/{id}", (HttpContext ctx, long id) =>
		{
			var me = Me(ctx);
			var rec = RecOf(id, me);
			return new { record = Code(ctx, me, false) ? rec : WithSecretsOf(rec, null) };
		});
		app.MapPost("/api/safeboxes/{id}/records", (HttpContext ctx, Rec body, long id) =>
		{
			var me = Me(ctx);
			var box = BoxOf(id, me);
			CheckPasswords(body);
			var rec = (Code(ctx, me, false) ? body : WithSecretsOf(body, null)) with { Id = ++next, BoxId = box.Id };
			rec.Attributes ??= new();
			records.Add(rec);
			return new { id = rec.Id };
		});
		// Without the access code, the record keeps its secret data as it is.
		app.MapPut("/api/records/{id}", (HttpContext ctx, Rec body, long id) =>
		{
			var me = Me(ctx);
			var old = RecOf(id, me);
			CheckPasswords(body);
			bool secrets = Code(ctx, me, false);
			var rec = (secrets ? body : WithSecretsOf(body, old)) with { Id = old.Id, BoxId = old.BoxId };
			rec.Attributes ??= new();
			records[records.IndexOf(old)] = rec;
			return new { record = secrets ? rec : WithSecretsOf(rec, null) };
		});
		app.MapDelete("/api/records/{id}", (HttpContext ctx, long id) => records.Remove(RecOf(id, Me(ctx))));

		app.MapGet("/api/records/{id}/password", (HttpContext ctx, long id) =>
		{
			var rec = SecretRecOf(ctx, id);
			return new { password = rec.Password };
		});
		app.MapPut("/api/records/{id}/password", (HttpContext ctx, Rec body, long id) =>
		{
			var rec = SecretRecOf(ctx, id);
			CheckPasswords(body);
			rec.Password = body.Password;
			rec.PasswordRe = body.PasswordRe;
		});
		// The file's name goes into the attribute, its bytes beside the record.
		app.MapPost("/api/records/{id}/files/{attribute}", async (HttpContext ctx, long id, string attribute) =>
		{
			var rec = SecretRecOf(ctx, id);
			var file = (await ctx.Request.ReadFormAsync()).Files[0];
			using var data = new MemoryStream();
			await file.CopyToAsync(data);
			files[(id, attribute)] = (file.FileName, data.ToArray());
			rec.Attributes[attribute] = file.FileName;
		});
		// A name outside ASCII goes percent-escaped in UTF-8 into filename*, after its charset prefix.
		app.MapGet("/api/records/{id}/files/{attribute}", (HttpContext ctx, long id, string attribute) =>
		{
			SecretRecOf(ctx, id);
			if (!files.TryGetValue((id, attribute), out var file))
				throw new Fail(404, $"Record {id} has no file in {attribute}");
			var ascii = new string(file.Name.Select(c => c < 127 && c >= ' ' && c != '"' ? c : '_').ToArray());
			ctx.Response.Headers.ContentDisposition = $"attachment; filename=\"{ascii}\"" + (ascii == file.Name ? "" : "; filename*=UTF-8''" + Uri.EscapeDataString(file.Name));
			return Results.Bytes(file.Data, "application/octet-stream");
		});

		app.MapGet("/api/passwords/{type}", (HttpContext ctx, string type) =>
		{
			Me(ctx);
			var policy = type switch { "Login" => LoginPolicy, "AccessCode" => AccessCodePolicy, _ => throw new Fail(404, $"No password policy {type}") };
			return new { password = Generate(policy) };
		});
		app.MapPost("/api/passwords", (HttpContext ctx, Requirements body) =>
		{
			Me(ctx);
			return new { password = Generate(body ?? throw new Fail(400, "No password requirements given")) };
		});

		// Needs no login: the ticket opens one box, whose account for this station and user it gives.
		app.MapGet("/api/station-password", (string ticket, string station, string user, string platform) =>
		{
			var t = seed.Tickets.FirstOrDefault(t => t.Name == ticket);
			var rec = records.FirstOrDefault(r => r.BoxId == t?.BoxId && r.ServerAddress == station && r.LoginName == user);
			string error = t == null ? "Unknown ticket" : t.Platform != null && t.Platform != platform ? "Wrong platform" : rec == null ? "No account of this user on this station" : null;
			return error == null ? $"OK,{Uri.EscapeDataString(rec.LoginName)},{Uri.EscapeDataString(rec.Password ?? "")}" : $"ERROR,{Uri.EscapeDataString(error)}";
		});

		return app;
	}
}
