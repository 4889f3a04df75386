// Stand-in for the ABP Framework (Volo.Abp.Localization): texts from the resource's embedded {"culture","texts"} JSON file.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.Localization;

namespace Volo.Abp.Localization
{
    public class AbpLocalizationOptions
    {
        public Type DefaultResourceType { get; set; }
    }

    public class JsonStringLocalizerFactory : IStringLocalizerFactory
    {
        private readonly ConcurrentDictionary<Type, IStringLocalizer> _localizers = new();

        public IStringLocalizer Create(Type resourceSource) => _localizers.GetOrAdd(resourceSource, type => new JsonStringLocalizer(LoadTexts(type)));

        public IStringLocalizer Create(string baseName, string location) => throw new NotSupportedException();

        private static Dictionary<string, string> LoadTexts(Type resourceType)
        {
            // Only the English file is ever read, so texts do not follow the current UI culture as
            // they do in ABP. The embedded resource name must end with Localization, the resource
            // type name without "Resource", and en.json.
            var fileName = $".Localization.{resourceType.Name.Replace("Resource", "")}.en.json";
            var resourceName = resourceType.Assembly.GetManifestResourceNames().Single(n => n.EndsWith(fileName));
            using var stream = resourceType.Assembly.GetManifestResourceStream(resourceName)!;
            using var document = JsonDocument.Parse(stream, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            return document.RootElement.GetProperty("texts").EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetString()!);
        }
    }

    public class JsonStringLocalizer(Dictionary<string, string> texts) : IStringLocalizer
    {
        public LocalizedString this[string name]
            => texts.TryGetValue(name, out var value) ? new LocalizedString(name, value) : new LocalizedString(name, name, resourceNotFound: true);

        public LocalizedString this[string name, params object[] arguments]
        {
            get
            {
                var text = this[name];
                return new LocalizedString(name, string.Format(text.Value, arguments), text.ResourceNotFound);
            }
        }

        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => texts.Select(t => new LocalizedString(t.Key, t.Value));
    }

    public class JsonStringLocalizer<TResource>(IStringLocalizerFactory factory) : IStringLocalizer<TResource>
    {
        private readonly IStringLocalizer _inner = factory.Create(typeof(TResource));

        public LocalizedString this[string name] => _inner[name];
        public LocalizedString this[string name, params object[] arguments] => _inner[name, arguments];
        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => _inner.GetAllStrings(includeParentCultures);
    }
}
