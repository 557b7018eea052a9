/*
 * Entity holding a text and an optional accept time; Client links one.
 */
using System;

namespace SelriVio.Core
{
    public class Oferta : Entity
    {
        public string Text { get; set; }
        public DateTime? AcceptDate { get; set; }
    }
}
