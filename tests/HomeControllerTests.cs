/*
 * Integration tests that post updates to the running site as Telegram would. They then check the
 * outcome in PostgreSQL through direct Npgsql queries and in the JSON-lines record of Bot API
 * calls. Each test seeds its own product and marketer codes and uses its own chat id, so tests
 * that share one database and one record can pick out their own rows and calls. Parallel runs are
 * off because the log-count test compares whole-file counts that other tests would change
 * meanwhile.
 */
using Npgsql;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelmeVia.Tests
{
    // Runs against the site, PostgreSQL and the Bot API stand-in that "bash run.sh test" starts.
    public class HomeControllerTests
    {
        static HttpClient site = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8090/") };
        static string database = "Host=127.0.0.1;Port=5433;Database=velnetor;Username=postgres";
        static string record = "/tmp/velmevia/botapi.jsonl";
        static string webRoot = Path.Combine(AppContext.BaseDirectory, "../../../../src/");
        static string addressPrompt = "در صورت امکان مشخصات زیر را در قالب یک پیام وارد کنید " + Environment.NewLine + "نام و نام خانوادگی" + Environment.NewLine + "استان" + Environment.NewLine + "شهر" + Environment.NewLine + "آدرس";
        /// <summary>
        /// The joins are inner joins on the user's mobile. A row exists once the basket has an
        /// order line and an address row, which the tests expect right after the phone step, with
        /// Address still empty.
        /// </summary>
        static string basketOfMobile = "SELECT b.\"Marketer\", b.\"IsOrderSpecialPercentageUsed\", b.\"MarketerOrderPercentage\", b.\"MarketerCommissionValue\", b.\"Price\", b.\"CallCenterStatus\", o.\"productId\", o.quantity, o.\"singleProductPrice\", a.\"Address\" " +
            "FROM \"Users\" u JOIN \"Baskets\" b ON b.\"userId\" = u.id JOIN \"Orders\" o ON o.\"basketId\" = b.id JOIN \"UsersAdresses\" a ON a.id = b.\"addressId\" WHERE u.mobile = @p0";

        static string Row(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(database))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                }
                using (var reader = command.ExecuteReader())
                {
                    return reader.Read() ? string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetValue(i))) : null;
                }
            }
        }

        /// <summary>
        /// The settings rows are inserted only into empty tables, so delivery prices of 30000 and
        /// 45000 and the order percentage of 10 are common to all tests. Returns
        /// "marketerId|productId", in that order.
        /// </summary>
        static string Seed(string productCode, string marketerCode, int? specialOrderPercentage, int? incrementalCoefficient, int photos)
        {
            Row("INSERT INTO \"Settings\" (\"DeliveryPriceUrban\", \"DeliveryPriceRural\") SELECT @p0, @p1 WHERE NOT EXISTS (SELECT 1 FROM \"Settings\")", 30000L, 45000L);
            Row("INSERT INTO \"MarketingSettings\" (\"OrderPercentage\") SELECT @p0 WHERE NOT EXISTS (SELECT 1 FROM \"MarketingSettings\")", 10);
            var product = Row("INSERT INTO \"Products\" (\"Code\", title, price, \"Commission\", \"telegramText\") VALUES (@p0, @p1, @p2, @p3, @p4) RETURNING id", productCode, "کیف " + productCode, 1250000L, 100000L, "چرم طبیعی");
            Row("INSERT INTO \"ProductGalleries\" (product_id, big) SELECT @p0, '/img/' || @p1 || '-' || n || '.jpg' FROM generate_series(1, @p2) n", int.Parse(product), productCode, photos);
            var marketer = Row("INSERT INTO \"Marketers\" (\"Code\", \"SpecialOrderPercentage\", \"IncrementalCoefficient\") VALUES (@p0, @p1, @p2) RETURNING id", marketerCode, specialOrderPercentage, incrementalCoefficient);
            return marketer + "|" + product;
        }

        /// <summary>
        /// Sends an update whose sender and chat are the same person, with the chat id as id. Null
        /// fields are left out, so a contact message carries no text. Blocks until the site answers
        /// and returns only the status.
        /// </summary>
        static HttpStatusCode Post(long chat, string text, string phoneNumber = null)
        {
            var person = new { id = chat, first_name = "Ali", last_name = "Rezaei", username = "ali" + chat };
            var message = new { message_id = 1, from = person, chat = person, date = 1, text, contact = phoneNumber == null ? null : new { phone_number = phoneNumber } };
            var update = JsonSerializer.Serialize(new { update_id = 1, message }, new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
            return site.PostAsync("Home/nisoqjanvnszhvk", new StringContent(update, Encoding.UTF8, "application/json")).Result.StatusCode;
        }

        static JsonElement[] Sent(long chat)
        {
            // Re-reads the whole record each time and keeps this chat's calls in written order.
            // ToString gives the same text whether chat_id was a number or a string.
            return File.ReadAllLines(record).Select(line => JsonDocument.Parse(line).RootElement).Where(sent => sent.GetProperty("chat_id").ToString() == chat.ToString()).ToArray();
        }

        static int Count(string file, string entry)
        {
            var text = File.ReadAllText(webRoot + file);
            // Each removed entry shortens the text by its length: three 6-character "Log : "
            // entries drop 18 characters, giving 3.
            return (text.Length - text.Replace(entry, "").Length) / entry.Length;
        }

        [Fact]
        public async Task HomePageAnswersWithIndexView()
        {
            Assert.Contains("<h1>VelmeVia</h1>", await site.GetStringAsync(""));
        }

        [Fact]
        public async Task SendImageSendsPhotoWithCaption()
        {
            await site.GetAsync("Home/sendImage?chat_id=100&text=caption100&photo=https://shop.example/100.jpg");
            var sent = Sent(100).Last();
            Assert.Equal("sendPhoto", sent.GetProperty("method").GetString());
            Assert.Equal("caption100", sent.GetProperty("caption").GetString());
            Assert.Equal("https://shop.example/100.jpg", sent.GetProperty("photo").GetString());
        }

        [Fact]
        public void StartAnswersOfferWithContactKeyboard()
        {
            var ids = Seed("P101", "M101", 15, 10, 2);
            Assert.Equal(HttpStatusCode.OK, Post(101, "/start M101P101"));
            var offer = Sent(101).Last();
            var text = offer.GetProperty("text").GetString();
            // The prices come from Seed: the product's 1250000 and the shared 30000 and 45000,
            // grouped by thousands in Persian digits.
            Assert.StartsWith("سلام Ali Rezaei عزیز" + Environment.NewLine + "کیف P101 که شما انتخاب کردین ، قیمتش ۱,۲۵۰,۰۰۰ تومان هستش و هزینه ارسالش برای تهران ۳۰,۰۰۰ تومان و برای شهرستان ۴۵,۰۰۰ تومان هست.", text);
            Assert.Contains("چرم طبیعی", text);
            Assert.True(offer.GetProperty("reply_markup").GetProperty("keyboard")[0][0].GetProperty("request_contact").GetBoolean());
            Assert.Equal(ids, Row("SELECT \"MarketerId\", \"ProductId\" FROM \"Telegram_Customers\" WHERE \"ChatId\" = @p0", "101"));

            // The product half of the payload is unknown, so the bot says the product is
            // unavailable.
            Post(101, "/start M101ZZZZ");
            Assert.Equal("محصول مورد نظر شما موجود نمی باشد", Sent(101).Last().GetProperty("text").GetString());

            var other = Seed("P106", "M106", null, null, 1).Split('|')[1];
            // An unknown marketer half still selects the product, so ProductId moves to P106.
            Post(101, "/start ZZZZP106");
            Assert.Equal(other, Row("SELECT \"ProductId\" FROM \"Telegram_Customers\" WHERE \"ChatId\" = @p0", "101"));
        }

        [Fact]
        public void ContactOrdersProductOnMarketerTerms()
        {
            var ids = Seed("P102", "M102", 15, 10, 2).Split('|');
            Post(102, "/start M102P102");
            // A shared contact with the +98 prefix is stored as the mobile 09120000102, which the
            // basket query looks up.
            Post(102, null, "+989120000102");
            // M102's own 15 percent is used (True), and the commission is 110000 against the
            // product's 100000, with coefficient 10. The address is still empty.
            Assert.Equal(ids[0] + "|True|15|110000|1250000|درحال بررسی|" + ids[1] + "|1|1250000|", Row(basketOfMobile, "09120000102"));
            var sent = Sent(102);
            // sent[0] is the offer, sent[1] the album of both gallery photos and sent[2] the
            // address prompt. The host and query string are stripped before comparing.
            Assert.Equal(new[] { "/img/P102-1.jpg", "/img/P102-2.jpg" }, sent[1].GetProperty("media").EnumerateArray().Select(photo => photo.GetProperty("media").GetString().Split('?')[0].Replace("https://shop.example", "")));
            Assert.Equal(addressPrompt, sent[2].GetProperty("text").GetString());
        }

        [Fact]
        public void TypedNumberOrdersProductOnGeneralTerms()
        {
            var ids = Seed("P103", "M103", null, null, 2).Split('|');
            Post(103, "/start M103P103");
            Post(103, "0912");
            Assert.Equal("ورودی نا معتبر است.", Sent(103).Last().GetProperty("text").GetString());

            Post(103, "09120000103");
            // Without a special percentage, the shared 10 from MarketingSettings is used (False)
            // and the commission stays at 100000.
            Assert.Equal(ids[0] + "|False|10|100000|1250000|درحال بررسی|" + ids[1] + "|1|1250000|", Row(basketOfMobile, "09120000103"));
            Assert.Equal(addressPrompt, Sent(103).Last().GetProperty("text").GetString());
        }

        [Fact]
        public void AddressGoesToLastBasket()
        {
            Seed("P104", "M104", null, null, 2);
            Post(104, "/start M104P104");
            Post(104, "09120000104");
            Post(104, "Tehran, Azadi 104");
            Assert.EndsWith("|Tehran, Azadi 104", Row(basketOfMobile, "09120000104"));
            Assert.Equal("بازم ازت ممنونم، سفارشت بصورت موقت ثبت شد" + Environment.NewLine + " خیلی زود یکی از همکارای من باهات تماس میگیره " + Environment.NewLine + "موفق باشی دوست من خداحافظ 🌹 .", Sent(104).Last().GetProperty("text").GetString());
        }

        [Fact]
        public void UpdatesAndRefusedSendsAreLogged()
        {
            Seed("P105", "M105", null, null, 1);
            // Counts are taken first because the log files keep entries from earlier tests and
            // runs.
            int notes = Count("Log.txt", "Log : "), errors = Count("test.txt", "Send Message ERROR");
            Post(105, "/start M105P105");
            Post(105, null, "+989120000105");
            // Two updates were posted, and two log entries are expected.
            Assert.Equal(notes + 2, Count("Log.txt", "Log : "));
            // The product has one photo, below the local Bot API's minimum of two per media group.
            // The test expects one refused send while the flow still reaches the address prompt.
            Assert.Equal(errors + 1, Count("test.txt", "Send Message ERROR"));
            Assert.Equal(addressPrompt, Sent(105).Last().GetProperty("text").GetString());
        }

        [Fact]
        public async Task PricesAreGroupedInPersianDigits()
        {
            // FixPrice groups ASCII digits with commas, while EnglishToPersian swaps digits one
            // for one without grouping.
            Assert.Equal("1,250,000", await site.GetStringAsync("Home/FixPrice?Price=1250000"));
            Assert.Equal("۱۲۵۰", await site.GetStringAsync("Home/EnglishToPersian?persianStr=1250"));
        }
    }
}
