/*
 * Holds one reviewed reference import: the source, converter, conversion plan, source and target
 * SHA-256 values and the generation it was built under. Errors merges the caller's validation
 * errors with the plan's own, and values and conflicts are read straight from the plan. ToString
 * renders the whole review as newline-separated text for the player to confirm.
 */
using ZalraRia.Cyribex.Crucible;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalraRia.Larder.Runtime {
    public sealed class LarderImportPreview {
        internal LarderImportPreview(LarderReferenceImport owner, string source, ConfigConverter converter, ConversionPreview plan, string sourceHash, string targetHash, long generation, IEnumerable<string> errors, IEnumerable<string> normalizations) {
            Owner = owner; Source = source; Converter = converter; Preview = plan; SourceSha256 = sourceHash; TargetSha256 = targetHash; Generation = generation;
            // Caller errors come first, then the plan's; both lists are copied into read-only
            // arrays, so later changes to the inputs do not show here.
            Errors = Array.AsReadOnly(errors.Concat(plan.Errors).ToArray()); Normalizations = Array.AsReadOnly(normalizations.ToArray());
        }
        internal LarderReferenceImport Owner { get; }
        internal ConfigConverter Converter { get; }
        internal long Generation { get; }
        public string Source { get; }
        public ConversionPreview Preview { get; }
        /// <summary>
        /// Values and Conflicts read through to Preview on every access rather than being copied.
        /// </summary>
        public IReadOnlyList<ConversionValue> Values => Preview.Values;
        public IReadOnlyList<string> Errors { get; }
        public IReadOnlyList<string> Normalizations { get; }
        public string SourceSha256 { get; }
        public string TargetSha256 { get; }
        public IReadOnlyList<ConversionConflict> Conflicts => Preview.Conflicts;
        /// <summary>
        /// Lines come in a fixed order: heading, mappings with invariant-culture values,
        /// normalizations, invalid entries, skipped unknowns, metadata, conflicts listing candidate
        /// source IDs, then both hashes.
        /// </summary>
        public override string ToString() => string.Join("\n", new[] {
            LarderText.Format("import_review", Source) }.Concat(Values.Select(v => v.SourceId + " → " + v.TargetId + " = " + Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture)))
            .Concat(Normalizations.Select(n => "Normalized: " + n)).Concat(Errors.Select(e => "Invalid: " + e)).Concat(Preview.Unknown.Select(e => "Skipped: " + e)).Concat(Preview.Metadata)
            .Concat(Conflicts.Select(c => "Choose source for " + c.TargetId + ": " + string.Join(", ", c.Choices.Select(v => v.SourceId)))).Concat(new[] { "Source SHA256: " + SourceSha256, "Target SHA256: " + TargetSha256 }));
    }
}
