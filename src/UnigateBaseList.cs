/*
 * Holds the fields common to list records: an integer id, title and slug, site language and
 * content ids, and who created and updated it, and when.
 */
using System;

namespace Jalnorel.Sdk
{
    public class UnigateBaseList
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Slug { get; set; }

        public Guid SiteLanguageId { get; set; }

        public Guid ContentId { get; set; }

        public Guid CreatedBy { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime UpdateDate { get; set; }

        public Guid UpdatedBy { get; set; }

    }
}
