/*
 * Plain data classes shaped like Telegram Bot API JSON, with no logic of their own. One group
 * nests an incoming update down to its sender, chat and shared contact. The others describe
 * outgoing reply and inline keyboards, keyboard removal and album photos.
 */
using System.Collections.Generic;

namespace VelmeVia.Helpers
{
    public class Telegram
    {
        public Message message { get; set; }
    }
    public class Message
    {
        public string text { get; set; }
        public Contact Contact { get; set; }
        public From from { get; set; }
        public Chat chat { get; set; }
    }
    public class Contact
    {
        public string phone_number { get; set; }
    }
    public class From
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string username { get; set; }
    }
    public class Chat
    {
        public string id { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
    }
    public class ReplyKeyboardMarkup
    {
        /// <summary>
        /// The outer list holds the rows, and each inner list holds the buttons of one row.
        /// </summary>
        public List<List<KeyboardButton>> keyboard { get; set; }
        public bool one_time_keyboard { get; set; }
        public bool resize_keyboard { get; set; }
        public bool selective { get; set; }
    }
    public class KeyboardButton
    {
        public string text { get; set; }
        /// <summary>
        /// When true, pressing the button shares the user's phone number, which comes back as a
        /// message's contact.
        /// </summary>
        public bool request_contact { get; set; }
        public bool request_location { get; set; }
    }
    public class InputMediaPhoto
    {
        public string type { get; set; }
        public string media { get; set; }
        public string caption { get; set; }
    }
    public class InlineKeyboardMarkup
    {
        public List<List<InlineKeyboardButton>> inline_keyboard { get; set; }
    }
    public class InlineKeyboardButton
    {
        public string text { get; set; }
        public string callback_data { get; set; }
    }
    public class ReplyKeyboardRemove
    {
        /// <summary>
        /// True asks the client to hide the current reply keyboard.
        /// </summary>
        public bool remove_keyboard { get; set; }
    }
}
