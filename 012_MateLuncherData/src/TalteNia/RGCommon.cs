/*
 * Process-wide static values: a settable id, a fixed version "1.10" and a fixed title.
 */
using System;

namespace TalteNia
{
    public static class RGCommon
    {
        public static int Id { get; set; }

        public static string Version { get; } = "1.10";

        public static string Title { get; } = "";
    }
}
