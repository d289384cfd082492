// Stand-in for the Telegram Bot API, which no machine here reaches: answers sendMessage, sendPhoto and
// sendMediaGroup on 127.0.0.1 as the Bot API does and appends each delivered call to a record file,
// one JSON line each. Usage: TelegramBotApi <port> <record file>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TelegramBotApi
{
    class Program
    {
        static Dictionary<string, int> messageIds = new Dictionary<string, int>();
        static JsonSerializerOptions readable = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            while (true)
            {
                var context = listener.GetContext();
                var answer = new JsonObject { ["ok"] = false };
                try
                {
                    var path = context.Request.Url.AbsolutePath.Split('/');
                    // Any path segment starting with bot passes, so any token works, unlike the
                    // Bot API, which answers a wrong token with 401 Unauthorized.
                    if (path.Length != 3 || !path[1].StartsWith("bot"))
                    {
                        throw new KeyNotFoundException();
                    }
                    // Only a JSON body is read. The Bot API also takes parameters in the query
                    // string or a form body, and those fail here.
                    var body = JsonNode.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()) as JsonObject;
                    answer["result"] = Deliver(path[2].ToLowerInvariant(), body ?? new JsonObject());
                    answer["ok"] = true;
                    var record = new JsonObject { ["method"] = path[2] };
                    foreach (var field in body)
                    {
                        record[field.Key] = field.Value?.DeepClone();
                    }
                    File.AppendAllText(args[1], record.ToJsonString(readable) + "\n");
                }
                catch (KeyNotFoundException)
                {
                    answer["error_code"] = context.Response.StatusCode = 404;
                    answer["description"] = "Not Found";
                }
                catch (Exception ex) when (ex is ArgumentException || ex is JsonException)
                {
                    answer["error_code"] = context.Response.StatusCode = 400;
                    answer["description"] = "Bad Request: " + ex.Message;
                }
                context.Response.ContentType = "application/json";
                using (var writer = new StreamWriter(context.Response.OutputStream))
                {
                    writer.Write(answer.ToJsonString(readable));
                }
            }
        }

        static JsonNode Deliver(string method, JsonObject body)
        {
            var chat = body["chat_id"];
            // Any non-empty chat_id is accepted, whereas the Bot API answers an unknown chat with
            // 400 chat not found.
            if (string.IsNullOrEmpty(chat?.ToString()))
            {
                throw new ArgumentException("chat_id is empty");
            }
            switch (method)
            {
                case "sendmessage":
                    if (string.IsNullOrEmpty(body["text"]?.ToString()))
                    {
                        throw new ArgumentException("message text is empty");
                    }
                    return Message(chat, "text", body["text"]);
                case "sendphoto":
                    if (string.IsNullOrEmpty(body["photo"]?.ToString()))
                    {
                        throw new ArgumentException("there is no photo in the request");
                    }
                    return Message(chat, "caption", body["caption"]);
                case "sendmediagroup":
                    var media = body["media"] as JsonArray;
                    if (media == null || media.Count < 2 || media.Count > 10)
                    {
                        throw new ArgumentException("media must include 2-10 items");
                    }
                    if (media.Any(item => item?["type"] == null || item["media"] == null))
                    {
                        throw new ArgumentException("each media item needs type and media");
                    }
                    return new JsonArray(media.Select(item => Message(chat, "caption", item["caption"])).ToArray());
            }
            throw new KeyNotFoundException();
        }

        static JsonNode Message(JsonNode chat, string field, JsonNode value)
        {
            var chatId = chat.ToString();
            messageIds[chatId] = messageIds.GetValueOrDefault(chatId) + 1;
            // Returned messages lack the sender and chat type that Bot API messages carry.
            var message = new JsonObject
            {
                ["message_id"] = messageIds[chatId],
                ["chat"] = new JsonObject { ["id"] = chat.DeepClone() },
                ["date"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };
            if (value != null)
            {
                message[field] = value.DeepClone();
            }
            return message;
        }
    }
}
