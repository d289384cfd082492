/*
 * An Entity Framework Core context on PostgreSQL through Npgsql, with plain entity classes for the
 * shop's data and the Telegram bot's per-chat state. Entities refer to each other only through
 * integer id columns, without navigation properties, so EF configures no relationships or foreign
 * keys between them.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Configuration;

namespace VelmeVia.Models
{
    /// <summary>
    /// Each DbSet maps to a table named after the property, and columns keep the C# property names,
    /// so raw SQL must quote mixed-case names such as "userId".
    /// </summary>
    public class VelnetorEntities : DbContext
    {
        public DbSet<User> Users { get; set; }
        public DbSet<Basket> Baskets { get; set; }
        public DbSet<Order> Orders { get; set; }
        public DbSet<UsersAdress> UsersAdresses { get; set; }
        public DbSet<Product> Products { get; set; }
        public DbSet<ProductGallery> ProductGalleries { get; set; }
        public DbSet<Marketer> Marketers { get; set; }
        public DbSet<MarketingSetting> MarketingSettings { get; set; }
        public DbSet<Setting> Settings { get; set; }
        public DbSet<Telegram_Customers> Telegram_Customers { get; set; }

        /// <summary>
        /// Runs for each context instance. If no connection string named VelnetorEntities is
        /// configured, the indexer returns null and reading ConnectionString throws.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseNpgsql(ConfigurationManager.ConnectionStrings["VelnetorEntities"].ConnectionString);
        }
    }
    /// <summary>
    /// The property id is the key by convention, and PostgreSQL generates it on insert.
    /// </summary>
    public class User
    {
        public int id { get; set; }
        public string mobile { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public DateTime CreationDate { get; set; }
    }
    /// <summary>
    /// One purchase. The marketer percentage and commission are stored on the basket itself instead
    /// of being read from the marketer later.
    /// </summary>
    public class Basket
    {
        public int id { get; set; }
        public int userId { get; set; }
        public int? Marketer { get; set; }
        public string OrderWay { get; set; }
        public bool payed { get; set; }
        public bool? IsOrderSpecialPercentageUsed { get; set; }
        public int? MarketerOrderPercentage { get; set; }
        public long? MarketerCommissionValue { get; set; }
        public string CallCenterStatus { get; set; }
        public long Price { get; set; }
        public int? addressId { get; set; }
        public DateTime creationDate { get; set; }
    }
    public class Order
    {
        public int id { get; set; }
        public int? productId { get; set; }
        public int userId { get; set; }
        public int basketId { get; set; }
        public int quantity { get; set; }
        public long singleProductPrice { get; set; }
        public DateTime creationDate { get; set; }
    }
    /// <summary>
    /// Holds only the text. A basket points here through addressId, since this row has no user
    /// column.
    /// </summary>
    public class UsersAdress
    {
        public int id { get; set; }
        public string Address { get; set; }
        public DateTime creationDate { get; set; }
    }
    public class Product
    {
        public int id { get; set; }
        public string Code { get; set; }
        public string title { get; set; }
        public long price { get; set; }
        public long Commission { get; set; }
        public string telegramText { get; set; }
    }
    public class ProductGallery
    {
        public int id { get; set; }
        public int product_id { get; set; }
        public string big { get; set; }
    }
    public class Marketer
    {
        public int id { get; set; }
        public string Code { get; set; }
        public int? SpecialOrderPercentage { get; set; }
        public int? IncrementalCoefficient { get; set; }
    }
    public class MarketingSetting
    {
        public int id { get; set; }
        public int? OrderPercentage { get; set; }
    }
    public class Setting
    {
        public int id { get; set; }
        public long DeliveryPriceUrban { get; set; }
        public long DeliveryPriceRural { get; set; }
    }
    /// <summary>
    /// Bot state for one chat, looked up by ChatId stored as text; after /start the tests find the
    /// chosen ProductId and MarketerId here.
    /// </summary>
    public class Telegram_Customers
    {
        public int id { get; set; }
        public string ChatId { get; set; }
        public string Name { get; set; }
        public string Username { get; set; }
        public string MobileNumber { get; set; }
        public int? UserId { get; set; }
        public int? ProductId { get; set; }
        public int? MarketerId { get; set; }
        public string StepString { get; set; }
        public string Address { get; set; }
        public DateTime CreationDate { get; set; }
    }
}
