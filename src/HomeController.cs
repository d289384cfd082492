/*
 * Runs a Telegram bot webhook that takes a chat through ordering one product. A /start payload
 * picks a product and, optionally, a marketer. A phone number, either shared as a contact or
 * typed, then creates the shop user, basket, order and an empty address. The next message becomes
 * the address. Progress for each chat lives in a Telegram_Customers row that AddOrUpdateUser loads
 * or creates on every update, and StepString marks when the next text is the address. Replies go
 * out through sendMessage and sendMediaGroup, which POST JSON to botApi + botToken + method name,
 * and errors are appended to files under one shared static lock.
 */
using VelmeVia.Helpers;
using VelmeVia.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Mvc;
using System.Web.Script.Serialization;

namespace VelmeVia.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// One data context per controller instance; the customer row loaded through it stays
        /// tracked, so any later SaveChanges in the same request also persists edits made to that
        /// row.
        /// </summary>
        VelnetorEntities db = new VelnetorEntities();
        string botToken = "YOUR_BOT_TOKEN";
        /// <summary>
        /// The request URL is plain concatenation with no separator between botApi and botToken, so
        /// any prefix the Bot API path needs must already be in the TelegramBotApi app setting.
        /// </summary>
        string botApi = System.Configuration.ConfigurationManager.AppSettings["TelegramBotApi"];
        /// <summary>
        /// Renders the default view; bot traffic goes to the POST action below.
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }
        /// <summary>
        /// Telegram posts each update here and it is bound into result. Branches are tried in a
        /// fixed order: shared contact, pending address step, /start payload, then typed mobile
        /// number or an invalid-input reply. Because the address step is checked before /start, any
        /// text sent while StepString is "Get address" is stored as the address, even a new /start.
        /// Every path returns 200, so the update is acknowledged even when handling failed.
        /// </summary>
        [HttpPost]
        public ActionResult nisoqjanvnszhvk(VelmeVia.Helpers.Telegram result)
        {
            Note(result.ToString());
            // The contact keyboard is built on every call but sent only by the /start branch. Its
            // single button has request_contact set, so tapping it shares the phone number.
            // one_time_keyboard hides the keyboard after use, and resize_keyboard fits it to the
            // button.
            ReplyKeyboardMarkup reply_markup = new ReplyKeyboardMarkup();
            var keyboard = new List<List<KeyboardButton>>();
            var keyboardRow = new List<KeyboardButton>();
            KeyboardButton contactButton = new KeyboardButton();
            contactButton.text = "ارسال شماره موبایل 📱";
            contactButton.request_location = false;
            contactButton.request_contact = true;
            keyboardRow.Add(contactButton);
            keyboard.Add(keyboardRow);
            reply_markup.keyboard = keyboard;
            reply_markup.one_time_keyboard = true;
            reply_markup.resize_keyboard = true;
            reply_markup.selective = true;
            // Filled from the product gallery in the two phone branches; it stays empty when the
            // product has no gallery rows.
            var inputPhotos = new List<InputMediaPhoto>();
            try
            {
                // The returned row carries ProductId, MarketerId, MobileNumber, UserId and
                // StepString from one update to the next.
                Telegram_Customers user = AddOrUpdateUser(result);
                string inputText = result.message.text;
                // The shared-contact branch comes first because a contact message carries no text,
                // so inputText can be null here.
                if (result.message.Contact != null)
                {
                    //shomare mobile contact  dasti ersal shode
                    string number = result.message.Contact.phone_number.Trim();
                    // Brings the number to local form, e.g. "+989121234567" becomes "989121234567"
                    // and then "09121234567". A number without the 98 prefix is kept as it is once
                    // the plus is removed.
                    number = number.TrimStart('+');
                    if (number.StartsWith("98"))
                    {
                        number = "0" + number.Substring(2);
                    }
                    user.MobileNumber = number;
                    // A shop user is matched by mobile and the first match is reused. Otherwise a
                    // new one is created from the sender's names and saved at once, so its id can
                    // be used below.
                    var userIsExit = db.Users.Where(r => r.mobile == user.MobileNumber.Trim()).FirstOrDefault();
                    if (userIsExit == null)
                    {
                        User ur = new User();
                        ur.mobile = user.MobileNumber;
                        ur.CreationDate = DateTime.Now;
                        ur.firstName = result.message.from.first_name;
                        ur.lastName = result.message.from.last_name;
                        db.Users.Add(ur);
                        db.SaveChanges();

                        userIsExit = ur;
                    }
                    user.UserId = userIsExit.id;
                    // The basket starts with the customer's MarketerId, which is replaced by the
                    // marketer's own id when that marketer is found. The percentage is the
                    // marketer's special one if it is non-null and non-zero, otherwise
                    // MarketingSettings.OrderPercentage. With no marketer found, neither
                    // percentage field is set.
                    Basket bs = new Basket();
                    bs.Marketer = user.MarketerId;
                    bs.OrderWay = "خرید ربات";
                    bs.payed = false;
                    bs.userId = userIsExit.id;
                    var generalSetting = db.MarketingSettings.FirstOrDefault();
                    var MarketerDetails = db.Marketers.Where(r => r.id == user.MarketerId).FirstOrDefault();
                    if (MarketerDetails != null)
                    {
                        bs.Marketer = MarketerDetails.id;
                        if (MarketerDetails.SpecialOrderPercentage != null && MarketerDetails.SpecialOrderPercentage != 0)
                        {
                            bs.IsOrderSpecialPercentageUsed = true;
                            bs.MarketerOrderPercentage = MarketerDetails.SpecialOrderPercentage;
                        }
                        else
                        {
                            bs.IsOrderSpecialPercentageUsed = false;
                            bs.MarketerOrderPercentage = generalSetting.OrderPercentage;
                        }
                    }
                    // The product is re-read by the id stored at /start. If it is gone, the reply
                    // is sent and the method returns before any basket is added.
                    var productDetails = db.Products.Where(r => r.id == user.ProductId).FirstOrDefault();
                    if (productDetails == null)
                    {
                        sendMessage(result.message.chat.id, "محصول مورد نظر شما موجود نمی باشد", null, null, null, null, null, null, null);
                        return new HttpStatusCodeResult(HttpStatusCode.OK);
                    }
                    // The commission is the product's own unless the marketer has a non-zero
                    // IncrementalCoefficient, which is treated as a percent raise. For example,
                    // coefficient 20 and commission 50000 give 0.2 × 50000 = 10000, so the total
                    // is about 60000. Convert.ToInt64 rounds to the nearest integer, with ties to
                    // even.
                    if (MarketerDetails == null || MarketerDetails.IncrementalCoefficient == null || MarketerDetails.IncrementalCoefficient == 0)
                    {
                        bs.MarketerCommissionValue = productDetails.Commission;
                    }
                    else
                    {
                        var percentage = MarketerDetails.IncrementalCoefficient.Value / 100f;
                        var increment = Convert.ToDouble(percentage * productDetails.Commission);
                        bs.MarketerCommissionValue = Convert.ToInt64(productDetails.Commission + increment);
                    }

                    bs.CallCenterStatus = "درحال بررسی";
                    bs.Price = productDetails.price;
                    bs.creationDate = DateTime.Now;
                    // The basket is saved first so that its generated id can fill order.basketId.
                    db.Baskets.Add(bs);
                    db.SaveChanges();
                    Order order = new Order();
                    order.productId = user.ProductId;
                    order.creationDate = DateTime.Now;
                    order.quantity = 1;
                    order.userId = userIsExit.id;
                    order.basketId = bs.id;
                    order.singleProductPrice = productDetails.price;
                    db.Orders.Add(order);
                    //insert address empty
                    UsersAdress ad = new UsersAdress();
                    ad.creationDate = DateTime.Now;
                    ad.Address = string.Empty;
                    // The order and the empty address are saved together. Only then does the
                    // address have an id, so the basket's addressId is set and saved in a second
                    // step. The Get address branch later fills in this empty row.
                    db.UsersAdresses.Add(ad);
                    db.SaveChanges();
                    bs.addressId = ad.id;
                    db.SaveChanges();

                    int ProductId = Convert.ToInt32(user.ProductId);
                    var product = db.Products.Where(r => r.id == ProductId).FirstOrDefault();
                    var productGallery = db.ProductGalleries.Where(r => r.product_id == ProductId).ToList();
                    // One photo per gallery row, each captioned with the product title.
                    if ( productGallery.Count > 0)
                    {
                        foreach (var item in productGallery)
                        {
                            InputMediaPhoto photo = new InputMediaPhoto();
                            // The URL is the fixed host plus the row's big path, with the escaped
                            // current time as a query, so the URL differs on each send.
                            photo.media = "https://shop.example" + item.big + "?time=" + Uri.EscapeDataString(DateTime.Now.ToString());
                            photo.type = "photo";
                            photo.caption = product.title;
                            inputPhotos.Add(photo);
                        }
                    }
                    // Saving the step before the sends means the next plain text is taken as the
                    // address even if a send fails, since the send methods log their own errors
                    // and do not throw.
                    user.StepString = "Get address";
                    db.SaveChanges();
                    sendMediaGroup(result.message.chat.id, inputPhotos);
                    sendMessage(result.message.chat.id, "در صورت امکان مشخصات زیر را در قالب یک پیام وارد کنید " + Environment.NewLine +
                                        "نام و نام خانوادگی" + Environment.NewLine +
                                        "استان" + Environment.NewLine +
                                        "شهر" + Environment.NewLine +
                                        "آدرس", null, null, null, null, null, null, null);

                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
                else if (user.StepString == "Get address")
                {
                    // The whole message text is stored as the address, both on the customer and on
                    // that user's newest basket (highest id). Clearing StepString ends the flow,
                    // so later messages reach the other branches.
                    user.Address = inputText;
                    user.StepString = string.Empty;
                    //find basket and updat address
                    var lastBasket = db.Baskets.Where(r => r.userId == user.UserId).OrderByDescending(r => r.id).FirstOrDefault();
                    var addressDetails = db.UsersAdresses.Where(r => r.id == lastBasket.addressId).FirstOrDefault();
                    // This normally finds the empty address created in the phone step. If there is
                    // none, a new address is attached to the basket instead, and the SaveChanges
                    // after this if persists that addressId together with the customer edits.
                    if (addressDetails != null)
                    {
                        addressDetails.Address = inputText;
                        db.SaveChanges();
                    }
                    else
                    {
                        UsersAdress ads = new UsersAdress();
                        ads.Address = inputText;
                        ads.creationDate = DateTime.Now;
                        db.UsersAdresses.Add(ads);
                        db.SaveChanges();
                        lastBasket.addressId = ads.id;
                    }
                    db.SaveChanges();
                    sendMessage(result.message.chat.id, "بازم ازت ممنونم، سفارشت بصورت موقت ثبت شد" + Environment.NewLine + " خیلی زود یکی از همکارای من باهات تماس میگیره " + Environment.NewLine + "موفق باشی دوست من خداحافظ 🌹 .", null, null, null, null, null, null, null);

                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
                else if ((result.message != null && result.message.text != null) && inputText.Contains("/start "))
                {
                    // Replace removes every "/start " in the text, wherever it appears. The rest
                    // is padded to eight characters and split: the first four are the marketer
                    // code, the next four the product code. For example, "AB12P001" gives "AB12"
                    // and "P001", and "AB" gives "AB  " and "    ". Characters past the eighth are
                    // ignored.
                    inputText = inputText.Replace("/start ", string.Empty);
                    // Delivery prices come from Settings, a separate table from the
                    // MarketingSettings used for percentages.
                    var generalsetting = db.Settings.FirstOrDefault();
                    string MarketerCode = inputText.PadRight(8).Substring(0, 4);
                    string ProductCode = inputText.PadRight(8).Substring(4, 4);
                    var productDetails = db.Products.Where(r => r.Code == ProductCode).FirstOrDefault();
                    var marketerDetails = db.Marketers.Where(r => r.Code == MarketerCode).FirstOrDefault();
                    // A product is stored only when its code matches. A marketer is stored only on
                    // a match, so when the marketer code is unknown a MarketerId from an earlier
                    // /start is kept.
                    if (productDetails != null)
                    {
                        user.ProductId = productDetails.id;
                        if (marketerDetails != null)
                        {
                            user.MarketerId = marketerDetails.id;
                        }
                        db.SaveChanges();
                        string offerText = string.Empty;
                        // The offer holds a greeting, the price and two delivery prices formatted
                        // by numerical, the product's telegramText and a request for a phone
                        // number. It is sent with the contact keyboard.
                        offerText = "سلام " + user.Name + " عزیز" + Environment.NewLine;
                        offerText = offerText + productDetails.title + " که شما انتخاب کردین ، قیمتش " + numerical(productDetails.price.ToString()) + " تومان هستش و هزینه ارسالش برای تهران " +
                            numerical(generalsetting.DeliveryPriceUrban.ToString()) + " تومان و برای شهرستان " + numerical(generalsetting.DeliveryPriceRural.ToString()) + " تومان هست." + Environment.NewLine;
                        offerText = offerText + "و اگر بخوام خلاصه توضیح بدم : " + Environment.NewLine;
                        offerText = offerText + productDetails.telegramText + Environment.NewLine;
                        offerText = offerText + "لطفا برای ثبت سفارش و یا دیدن عکس های بیشتر از محصول ، شماره موبایلتون رو بفرستید . 😊🙏" + Environment.NewLine;
                        offerText = offerText + "( یک شماره تلفن روشن و درست مثل 09121234567 )";
                        sendMessage(result.message.chat.id, offerText, null, null, null, null, null, reply_markup, null);
                        return new HttpStatusCodeResult(HttpStatusCode.OK);
                    }
                    else
                    {
                        sendMessage(result.message.chat.id, "محصول مورد نظر شما موجود نمی باشد", null, null, null, null, null, null, null);
                        return new HttpStatusCodeResult(HttpStatusCode.OK);
                    }
                }
                else
                {
                    // A typed number is accepted only if it is exactly 11 characters and starts
                    // with "09", e.g. "09121234567". The remaining characters are not checked and
                    // no normalization is done.
                    if (inputText != null && inputText.Length == 11 && inputText.Substring(0, 2) == "09")
                    {
                        user.MobileNumber = inputText;
                        db.SaveChanges();
                        int ProductId = Convert.ToInt32(user.ProductId);

                        // Unlike the contact branch, the product is checked before any user or
                        // basket is created, so a missing product leaves only MobileNumber saved.
                        Product p = db.Products.Where(r => r.id == ProductId).FirstOrDefault();
                        if (p == null)
                        {
                            sendMessage(result.message.chat.id, "محصول مورد نظر شما موجود نمی باشد", null, null, null, null, null, null, null);
                            return new HttpStatusCodeResult(HttpStatusCode.OK);
                        }
                        // From here on the user, basket, commission, order and address steps match
                        // the contact branch, including the save order that gives basket and
                        // address their ids before they are referenced.
                        var userIsExit = db.Users.Where(r => r.mobile == user.MobileNumber.Trim()).FirstOrDefault();
                        if (userIsExit == null)
                        {
                            User ur = new User();
                            ur.mobile = user.MobileNumber;
                            ur.CreationDate = DateTime.Now;
                            ur.firstName = result.message.from.first_name;
                            ur.lastName = result.message.from.last_name;
                            db.Users.Add(ur);
                            db.SaveChanges();

                            userIsExit = ur;
                        }
                        user.UserId = userIsExit.id;
                        Basket bs = new Basket();
                        bs.Marketer = user.MarketerId;
                        bs.OrderWay = "خرید ربات";
                        bs.payed = false;
                        bs.userId = userIsExit.id;
                        var MarketerDetails = db.Marketers.Where(r => r.id == user.MarketerId).FirstOrDefault();
                        var generalSetting = db.MarketingSettings.FirstOrDefault();
                        if (MarketerDetails != null)
                        {
                            bs.Marketer = MarketerDetails.id;
                            if (MarketerDetails.SpecialOrderPercentage != null && MarketerDetails.SpecialOrderPercentage != 0)
                            {
                                bs.IsOrderSpecialPercentageUsed = true;
                                bs.MarketerOrderPercentage = MarketerDetails.SpecialOrderPercentage;
                            }
                            else
                            {
                                bs.IsOrderSpecialPercentageUsed = false;
                                bs.MarketerOrderPercentage = generalSetting.OrderPercentage;
                            }
                        }
                        var productDetails = db.Products.Where(r => r.id == user.ProductId).FirstOrDefault();
                        if (MarketerDetails == null || MarketerDetails.IncrementalCoefficient == null || MarketerDetails.IncrementalCoefficient == 0)
                        {
                            bs.MarketerCommissionValue = productDetails.Commission;
                        }
                        else
                        {
                            var percentage = MarketerDetails.IncrementalCoefficient.Value / 100f;
                            var increment = Convert.ToDouble(percentage * productDetails.Commission);
                            bs.MarketerCommissionValue = Convert.ToInt64(productDetails.Commission + increment);
                        }

                        bs.CallCenterStatus = "درحال بررسی";
                        bs.Price = productDetails.price;
                        bs.creationDate = DateTime.Now;
                        db.Baskets.Add(bs);
                        db.SaveChanges();
                        Order order = new Order();
                        order.productId = user.ProductId;
                        order.creationDate = DateTime.Now;
                        order.quantity = 1;
                        order.userId = userIsExit.id;
                        order.basketId = bs.id;
                        // The order price comes from p while the basket price comes from
                        // productDetails; both are reads of the same product id.
                        order.singleProductPrice = p.price;
                        db.Orders.Add(order);
                        //insert address empty
                        UsersAdress ad = new UsersAdress();
                        ad.creationDate = DateTime.Now;
                        ad.Address = string.Empty;
                        db.UsersAdresses.Add(ad);
                        db.SaveChanges();
                        bs.addressId = ad.id;
                        db.SaveChanges();

                        // Uses the product id converted above, so the gallery matches the product
                        // whose title is used as the caption.
                        var productGallery = db.ProductGalleries.Where(r => r.product_id == ProductId).ToList();
                        if ( productGallery.Count > 0)
                        {
                            foreach (var item in productGallery)
                            {
                                InputMediaPhoto photo = new InputMediaPhoto();
                                photo.media = "https://shop.example" + item.big + "?time=" + Uri.EscapeDataString(DateTime.Now.ToString());
                                photo.type = "photo";
                                photo.caption = p.title;
                                inputPhotos.Add(photo);
                            }
                        }
                        user.StepString = "Get address";
                        db.SaveChanges();
                        sendMediaGroup(result.message.chat.id, inputPhotos);
                        sendMessage(result.message.chat.id, "در صورت امکان مشخصات زیر را در قالب یک پیام وارد کنید " + Environment.NewLine +
                                            "نام و نام خانوادگی" + Environment.NewLine +
                                            "استان" + Environment.NewLine +
                                            "شهر" + Environment.NewLine +
                                            "آدرس", null, null, null, null, null, null, null);

                        return new HttpStatusCodeResult(HttpStatusCode.OK);
                    }
                    else
                    {
                        sendMessage(result.message.chat.id, "ورودی نا معتبر است.", null, null, null, null, null, null, null);

                        return new HttpStatusCodeResult(HttpStatusCode.OK);
                    }
                }


            }
            catch (Exception ex)
            {
                // Anything thrown inside a branch is logged to Log.txt, and execution falls
                // through to the 200 below. Rows saved by earlier SaveChanges calls remain.
                Note(ex.ToString());
            }
            return new HttpStatusCodeResult(HttpStatusCode.OK);
        }

        /// <summary>
        /// Looks the customer up by chat id and returns an existing row unchanged. Otherwise it
        /// creates a row with Name built from the chat's first and last names joined by a space and
        /// Username from the sender, then saves it so it gets its key. On any exception it logs and
        /// returns null.
        /// </summary>
        private Telegram_Customers AddOrUpdateUser(VelmeVia.Helpers.Telegram result)
        {

            try
            {

                var customer = db.Telegram_Customers.Where(r => r.ChatId == result.message.chat.id).FirstOrDefault();
                if (customer == null)
                {

                    Telegram_Customers tm = new Telegram_Customers();
                    tm.ChatId = result.message.chat.id;
                    tm.Name = result.message.chat.first_name + " " + result.message.chat.last_name;
                    tm.CreationDate = DateTime.Now;
                    tm.Username = result.message.from.username;

                    db.Telegram_Customers.Add(tm);
                    db.SaveChanges();
                    return tm;
                }
                else
                {
                    return customer;
                }
            }
            catch (Exception ex)
            {
                Note(ex.ToString());
                return null;
            }



        }
        /// <summary>
        /// Static, so it is shared by every controller instance. Concurrent requests therefore
        /// append to Log.txt and test.txt one at a time.
        /// </summary>
        static object noteLock = new object();
        /// <summary>
        /// Appends to Log.txt in the application root through Server.MapPath, so it needs a live
        /// request. Each entry starts on a new line with a "Log : " prefix.
        /// </summary>
        private void Note(string text)
        {
            lock (noteLock)
            {
                System.IO.File.AppendAllText(Server.MapPath("~/Log.txt"), Environment.NewLine + "Log : " + text + Environment.NewLine);
            }
        }
        /// <summary>
        /// POSTs JSON to SendMessage with chat_id, text and at most one markup. removeBtn wins over
        /// the inline markup, which wins over the reply keyboard; with none of them, only the text
        /// is sent. The anonymous property is named reply_markup so that the JSON key matches the
        /// Bot API field.
        /// </summary>
        public void sendMessage(string chat_id, string text, string parse_mode, bool? disable_web_page_preview, bool? disable_notification, int? reply_to_message_id, InlineKeyboardMarkup reply_markup, ReplyKeyboardMarkup replyKeyboardMarkup, ReplyKeyboardRemove removeBtn)
        {

            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(botApi + botToken + "/SendMessage");
                // ServicePointManager.SecurityProtocol is process-wide, so this assignment affects
                // every later outbound connection in the application.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";
                if (removeBtn != null)
                {
                    using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        var ss = new JavaScriptSerializer().Serialize(new { chat_id, text, reply_markup = removeBtn });
                        streamWriter.Write(ss);
                    }
                }
                else
                {
                    if (reply_markup == null)
                    {
                        if (replyKeyboardMarkup != null)
                        {
                            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                            {
                                var ss = new JavaScriptSerializer().Serialize(new { chat_id, text, reply_markup = replyKeyboardMarkup });
                                streamWriter.Write(ss);
                            }
                        }
                        else
                        {
                            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                            {
                                var ss = new JavaScriptSerializer().Serialize(new { chat_id, text });
                                streamWriter.Write(ss);
                            }
                        }
                    }
                    else
                    {
                        using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                        {
                            var ss = new JavaScriptSerializer().Serialize(new { chat_id, text, reply_markup });
                            streamWriter.Write(ss);
                        }
                    }

                }

                // GetResponse throws WebException on a non-success status. The body is read and
                // discarded, and failures go to test.txt instead of being rethrown, so callers
                // carry on.
                var responses = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var streamReader = new StreamReader(responses.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                }
            }
            catch (Exception ee)
            {
                lock (noteLock)
                {
                    System.IO.File.AppendAllText(Server.MapPath("~/test.txt"), Environment.NewLine + "Send Message ERROR : " + ee.ToString() + Environment.NewLine);
                }
            }

        }
        /// <summary>
        /// Same pattern against sendPhoto: text is sent as the caption and photo as given, with the
        /// inline markup included only when it is non-null.
        /// </summary>
        public void sendImage(string chat_id, string text, string photo, string parse_mode, bool? disable_web_page_preview, bool? disable_notification, int? reply_to_message_id, InlineKeyboardMarkup reply_markup)
        {

            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(botApi + botToken + "/sendPhoto");
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";
                if (reply_markup == null)
                {
                    using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        var ss = new JavaScriptSerializer().Serialize(new { chat_id, caption = text, photo });
                        streamWriter.Write(ss);
                    }
                }
                else
                {
                    using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        var ss = new JavaScriptSerializer().Serialize(new { chat_id, caption = text, photo, reply_markup });
                        streamWriter.Write(ss);
                    }
                }
                var responses = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var streamReader = new StreamReader(responses.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                }
            }
            catch (Exception ee)
            {
                lock (noteLock)
                {
                    System.IO.File.AppendAllText(Server.MapPath("~/test.txt"), Environment.NewLine + "ERROR : " + ee.ToString() + Environment.NewLine);
                }
            }

        }
        /// <summary>
        /// Reverses UTF-16 code units, which is enough for the digit strings FixPrice passes in.
        /// </summary>
        public static string Reverse(string s)
        {
            // Get array of characters.
            char[] arr = s.ToCharArray();
            // Reverse array of characters.
            Array.Reverse(arr);
            // Construct the reversed string.
            return new string(arr);
        }
        /// <summary>
        /// Groups thousands by reversing the string, adding a comma after every third character
        /// while more remain, then reversing back. For example, "1250000" becomes "0000521", then
        /// "000,052,1", then "1,250,000". "250000" gives "250,000" with no leading comma because of
        /// the (i + 1) &lt; Length check. Input is not checked to be digits, so a sign or decimal
        /// point counts as a character.
        /// </summary>
        public string FixPrice(string Price)
        {
            Price = Reverse(Price);
            var longString = String.Empty;
            for (int i = 0; i < Price.Length; i++)
            {
                longString += Price[i].ToString();
                if (((i + 1) % 3) == 0 && (i + 1) < Price.Length)
                {
                    longString += ",";
                }
            }

            return Reverse(longString);
        }
        /// <summary>
        /// Turns ASCII digits into Persian digits. For each character of the original string, all
        /// of its occurrences are replaced. A non-digit such as the comma raises
        /// KeyNotFoundException, which is swallowed, so that character is kept: "1,250,000" becomes
        /// "۱,۲۵۰,۰۰۰". A null input makes the foreach throw, and the outer catch returns null.
        /// </summary>
        public string EnglishToPersian(string persianStr)
        {
            try
            {
                Dictionary<Char, Char> LettersDictionary = new Dictionary<char, char>
                {
                    ['0'] = '۰',
                    ['1'] = '۱',
                    ['2'] = '۲',
                    ['3'] = '۳',
                    ['4'] = '۴',
                    ['5'] = '۵',
                    ['6'] = '۶',
                    ['7'] = '۷',
                    ['8'] = '۸',
                    ['9'] = '۹'
                };

                foreach (char item in persianStr)
                {
                    try
                    {
                        persianStr = persianStr.Replace(item, LettersDictionary[item]);
                    }
                    catch (Exception)
                    {
                    }
                }

                return persianStr;
            }
            catch (Exception)
            {
                return persianStr;
            }
        }
        /// <summary>
        /// Turns a raw price string into its display form, e.g. "1250000" becomes "۱,۲۵۰,۰۰۰".
        /// </summary>
        private string numerical(string number)
        {


            return EnglishToPersian(FixPrice(number));
        }
        /// <summary>
        /// POSTs chat_id and the photo list as JSON to sendMediaGroup, each item serialized with
        /// its type, media URL and caption. Errors are logged to test.txt as in sendMessage.
        /// </summary>
        public void sendMediaGroup(string chat_id, List<InputMediaPhoto> media)
        {

            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(botApi + botToken + "/sendMediaGroup");
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";

                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    var ss = new JavaScriptSerializer().Serialize(new { chat_id, media });
                    streamWriter.Write(ss);
                }

                var responses = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var streamReader = new StreamReader(responses.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                }
            }
            catch (Exception ee)
            {
                lock (noteLock)
                {
                    System.IO.File.AppendAllText(Server.MapPath("~/test.txt"), Environment.NewLine + "Send Message ERROR : " + ee.ToString() + Environment.NewLine);
                }
            }

        }
    }
}
