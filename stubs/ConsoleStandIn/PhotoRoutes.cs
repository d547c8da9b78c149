// Stand-in for the console's photo service on its HTTP port 8080: takes the phone's uploads (POST /upload), serves the photos its JD_NewPhoto messages announce.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using WebSocketSharp;
using WebSocketSharp.Server;

public sealed partial class ConsoleStandIn
{
    private readonly List<byte[]> _uploads = new List<byte[]>();

    // While set, an upload gets the console's no-room answer, 507; the data file sets it with "noRoom": true.
    public bool NoRoom { get; set; }

    // The photos the phone uploaded, in order.
    public byte[][] Uploads
    {
        get { lock (_uploads) return _uploads.ToArray(); }
    }

    partial void AddRoutes()
    {
        NoRoom = _data.TryGetProperty("noRoom", out var noRoom) && noRoom.GetBoolean();
        var photoPaths = Entries("messages")
            .Where(m => m.TryGetProperty("__class", out var c) && c.GetString() == "JD_NewPhoto_ConsoleCommandData")
            .SelectMany(m => m.GetProperty("locations").EnumerateObject().Select(location => location.Value.GetString()))
            .ToHashSet();
        _http.OnPost += (sender, e) => Upload(e);
        _http.OnGet += (sender, e) =>
        {
            var path = e.Request.Url.AbsolutePath;
            Print("HTTP GET " + path);
            if (!photoPaths.Contains(path))
            {
                e.Response.StatusCode = 404;
                e.Response.Close();
                return;
            }
            e.Response.ContentType = "image/png";
            e.Response.WriteContent(Png(1280, 720));
        };
    }

    // The form's "photo" part is a PNG: its size is in its header.
    private void Upload(HttpRequestEventArgs e)
    {
        var body = new MemoryStream();
        e.Request.InputStream.CopyTo(body);
        var text = Encoding.Latin1.GetString(body.ToArray());
        var type = (e.Request.ContentType ?? "").Split("boundary=");
        var part = type.Length < 2 ? null : text.Split("--" + type[1]).FirstOrDefault(p => p.Contains("name=\"photo\""));
        if (e.Request.Url.AbsolutePath != "/upload" || part == null)
        {
            e.Response.StatusCode = 400;
            e.Response.Close();
            return;
        }
        var photo = Encoding.Latin1.GetBytes(part.Substring(part.IndexOf("\r\n\r\n") + 4, part.Length - part.IndexOf("\r\n\r\n") - 6));
        Print("HTTP upload " + BinaryPrimitives.ReadInt32BigEndian(photo.AsSpan(16)) + "x" + BinaryPrimitives.ReadInt32BigEndian(photo.AsSpan(20))
            + " PNG, " + photo.Length + " bytes" + (NoRoom ? ": no room" : ""));
        if (NoRoom)
        {
            e.Response.StatusCode = 507;
            e.Response.StatusDescription = "Insufficient Storage";
        }
        else
        {
            lock (_uploads)
                _uploads.Add(photo);
        }
        e.Response.Close();
    }

    // A black RGB picture of the console's photo size.
    private static byte[] Png(int width, int height)
    {
        var pixels = new MemoryStream();
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            zlib.Write(new byte[(width * 3 + 1) * height]);
        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8;
        header[9] = 2;
        var png = new MemoryStream();
        png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    private static void Chunk(Stream png, string type, byte[] data)
    {
        var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        uint crc = 0xFFFFFFFF;
        foreach (var b in body)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
                crc = (crc >> 1) ^ (0xEDB88320 & (0u - (crc & 1)));
        }
        var number = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
        png.Write(number);
        png.Write(body);
        BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
        png.Write(number);
    }
}
