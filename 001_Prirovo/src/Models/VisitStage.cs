/*
 * String constants naming visit stages, in declaration order; each constant's value equals its own
 * name.
 */
namespace Prirovo.Models
{
    public class VisitStage
    {
        public VisitStage()
        {
        }
        public const string Requested = "Requested";
        public const string Responced = "Responced";
        public const string VisitDetermined = "VisitDetermined";
        public const string Visited = "Visited";
        public const string OpinionSubmitted = "OpinionSubmitted";
        public const string Cancelled = "Cancelled";
        public const string Closed = "Closed";
    }
}
