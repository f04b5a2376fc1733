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

	public class Seed
	{
		public List<User> Users { get; set; }
		public List<Box> Boxes { get; set; }
		public List<Rec> Records { get; set; }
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

		return app;
	}
}
