// Stand-in for the shop's servers (www.elnera.example, reader.elnera.example, www.bookstore.example,
// reader.bookstore.example): one app answering all their paths from data.json, on 127.0.0.1:443 with
// a self-signed certificate for those names that it makes at its first start. Book files are served
// encrypted with the book's vendor key, the scheme that the app's Crypto.DecryptFile undoes; devices
// it is sent are recorded for as long as it runs.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

var here = AppContext.BaseDirectory;
var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(here, "data.json")), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
var hosts = new[] { "www.elnera.example", "reader.elnera.example", "www.bookstore.example", "reader.bookstore.example" };
var certificate = LoadOrMakeCertificate(args.Length > 0 ? args[0] : Path.Combine(here, "cert.pem"));

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443, o => o.UseHttps(certificate)));
var app = builder.Build();
// As a web server does, an error with no body of its own is answered with an HTML page.
app.UseStatusCodePages("text/html", "<!DOCTYPE html><html><body><h1>Error {0}</h1></body></html>");

User FindUser(string mail) => data.Users.FirstOrDefault(u => string.Equals(u.Mail, mail, StringComparison.OrdinalIgnoreCase));

app.MapPost("/api/v2/user/login", (HttpRequest request) =>
{
    var form = request.Form;
    var user = FindUser(form["username"]);
    if (user == null || user.Password == null || user.Password != form["password"])
    {
        return Results.Json(new[] { "Wrong username or password." }, statusCode: 401);
    }
    object Field(string value) => new { und = new[] { new { safe_value = value } } };
    return Results.Json(new { user = new { uid = user.Uid.ToString(), mail = user.Mail, status = "1", field_first_name = Field(user.FirstName), field_last_name = Field(user.LastName) } });
}).RequireHost("www.elnera.example");

app.MapGet("/api/Bdetails/GetUserDevices", (string _useremail) =>
    Results.Json(data.Devices.Where(d => string.Equals(d.Email, _useremail, StringComparison.OrdinalIgnoreCase))
        .Select(d => new { DeviceId = d.DeviceId, EMail = d.Email, IsActiveDevice = true })))
    .RequireHost("reader.elnera.example");

app.MapGet("/api/Bdetails/SaveDeviceDetails", (string stream) =>
{
    // A '+' of the base64 text arrives as a space when the caller does not escape it.
    var json = Encoding.UTF8.GetString(Convert.FromBase64String(stream.Replace(' ', '+')));
    lock (data.Devices)
    {
        foreach (var device in JsonDocument.Parse(json).RootElement.EnumerateArray())
        {
            var email = device.GetProperty("EMail").GetString();
            var id = device.GetProperty("DeviceId").GetString();
            if (!data.Devices.Any(d => d.Email == email && d.DeviceId == id))
            {
                data.Devices.Add(new Device { Email = email, DeviceId = id });
            }
        }
    }
    return Results.Json(true);
}).RequireHost("reader.elnera.example");

app.MapGet("/api/Bdetails/GetMemberDetailsForSocialLogin", (string _uname) =>
{
    var user = FindUser(_uname);
    return user == null
        ? Results.Content("null", "application/json")
        : Results.Json(new { UserId = user.Uid, FirstName = user.FirstName, LastName = user.LastName, Email = user.Mail, IsActive = true });
}).RequireHost("reader.elnera.example");

// A member with no books list has no shop account yet.
app.MapGet("/api/v2/get-ebooks-by-email", (string mail) => FindUser(mail) is { Books: null }
    ? Results.NotFound()
    : Results.Json((FindUser(mail)?.Books ?? new List<string>()).Select(isbn => data.Books.Single(b => b.Isbn == isbn))
        .Select(b => new { BookId = b.Isbn, ProductId = b.Isbn, Sku = b.Isbn, Name = b.Title, QtyOrdered = "1", FullImage = b.FullImage, Author = b.Author })))
    .RequireHost("www.bookstore.example");

app.MapGet("/api/Bdetails/GetBookByIsbn", (string _isbn) =>
{
    var b = data.Books.FirstOrDefault(x => x.Isbn == _isbn);
    return b == null
        ? Results.Content("null", "application/json")
        : Results.Json(new { ISBN = b.Isbn, Title = b.Title, Author = b.Author, Image = b.Image, VendorKey = b.VendorKey, FileExt = b.FileExt, IsActiveBook = true });
}).RequireHost("reader.bookstore.example");

app.MapGet("/contents/files/PublicLibrary/{isbn}/{file}", (string isbn, string file) =>
{
    var b = data.Books.FirstOrDefault(x => x.Isbn == isbn && x.Title + ".zip" == file);
    if (b == null)
    {
        return Results.NotFound();
    }
    var epub = File.ReadAllBytes(Path.Combine(here, "books", b.Isbn + ".epub"));
    return Results.Bytes(Encrypt(epub, b.VendorKey), "application/zip");
}).RequireHost("reader.bookstore.example");

app.Run();

// AES-CBC with key and IV derived from the vendor key, salted with the app's fixed 12 bytes.
static byte[] Encrypt(byte[] plain, string vendorKey)
{
    using var kdf = new Rfc2898DeriveBytes(vendorKey, Convert.FromBase64String("1qaz2wsx3edc4rfv"), 1000, HashAlgorithmName.SHA1);
    using var aes = Aes.Create();
    aes.Key = kdf.GetBytes(32);
    aes.IV = kdf.GetBytes(16);
    return aes.EncryptCbc(plain, aes.IV);
}

X509Certificate2 LoadOrMakeCertificate(string pemPath)
{
    var keyPath = Path.ChangeExtension(pemPath, ".key");
    if (!File.Exists(pemPath) || !File.Exists(keyPath))
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=elnera stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        foreach (var host in hosts)
        {
            names.AddDnsName(host);
        }
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
        File.WriteAllText(pemPath, made.ExportCertificatePem());
        File.WriteAllText(keyPath, key.ExportPkcs8PrivateKeyPem());
    }
    var pem = X509Certificate2.CreateFromPemFile(pemPath, keyPath);
    return X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
}

class Data
{
    public List<User> Users { get; set; }
    public List<Book> Books { get; set; }
    public List<Device> Devices { get; set; }
}

class User
{
    public long Uid { get; set; }
    public string Mail { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public List<string> Books { get; set; }
}

class Book
{
    public string Isbn { get; set; }
    public string Title { get; set; }
    public string Author { get; set; }
    public string Image { get; set; }
    public string FullImage { get; set; }
    public string VendorKey { get; set; }
    public string FileExt { get; set; }
}

class Device
{
    public string Email { get; set; }
    public string DeviceId { get; set; }
}
