/*
 * Holds a user's Guid id and slug, as kept in the session account.
 */
using System;

namespace JALNOREL.Common.Models.DbModels
{
    public class User
    {
        public Guid Id { get; set; }
        public string Slug { get; set; }
    }
}
