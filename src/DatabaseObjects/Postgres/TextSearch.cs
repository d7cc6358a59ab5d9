/*
 * Creates models for the four text search object kinds: configurations, dictionaries, parsers and
 * templates. Each factory copies its catalog row and resolves the schema from the namespace OID.
 * Configurations also look up their parser's name, and dictionaries their template's name, so
 * those references hold names rather than OIDs.
 */
using Catalogs;

namespace DatabaseObjects.Postgres
{
    public class TextSearchConfiguration : DatabaseObject, ITextSearchConfiguration
    {
        public string Parser { get; set; }

        /// <summary>
        /// One "token: dictionaries" entry per mapped token type.
        /// </summary>
        public string[] Mappings { get; set; }
    }

    public static class TextSearchConfigurationFactory
    {
        /// <summary>
        /// The parser is looked up in PgTsParsers by CfgParser and kept by name alone, without its
        /// schema. Mappings is copied as already formatted.
        /// </summary>
        public static TextSearchConfiguration Create(PgCatalog catalog, PgTsConfig pgTsConfig)
        {
            return new TextSearchConfiguration
            {
                Name = pgTsConfig.CfgName,
                SchemaName = catalog.PgNamespaces[pgTsConfig.CfgNamespace].NspName,
                Parser = catalog.PgTsParsers[pgTsConfig.CfgParser].PrsName,
                Mappings = pgTsConfig.Mappings
            };
        }
    }

    public class TextSearchDictionary : DatabaseObject, ITextSearchDictionary
    {
        public string Template { get; set; }
        public string InitOption { get; set; }
    }

    public static class TextSearchDictionaryFactory
    {
        /// <summary>
        /// The template follows the same pattern: DictTemplate keys PgTsTemplates and only TmplName
        /// is kept. InitOption stays the raw option string, for instance stopwords = 'english'.
        /// </summary>
        public static TextSearchDictionary Create(PgCatalog catalog, PgTsDict pgTsDict)
        {
            return new TextSearchDictionary
            {
                Name = pgTsDict.DictName,
                SchemaName = catalog.PgNamespaces[pgTsDict.DictNamespace].NspName,
                Template = catalog.PgTsTemplates[pgTsDict.DictTemplate].TmplName,
                InitOption = pgTsDict.DictInitOption
            };
        }
    }

    public class TextSearchParser : DatabaseObject, ITextSearchParser
    {
        public string Start { get; set; }
        public string Token { get; set; }
        public string End { get; set; }
        public string Headline { get; set; }
        public string LexTypes { get; set; }
    }

    public static class TextSearchParserFactory
    {
        /// <summary>
        /// The parser's support functions are copied as the row's text, not resolved through the
        /// catalog.
        /// </summary>
        public static TextSearchParser Create(PgCatalog catalog, PgTsParser pgTsParser)
        {
            return new TextSearchParser
            {
                Name = pgTsParser.PrsName,
                SchemaName = catalog.PgNamespaces[pgTsParser.PrsNamespace].NspName,
                Start = pgTsParser.PrsStart,
                Token = pgTsParser.PrsToken,
                End = pgTsParser.PrsEnd,
                Headline = pgTsParser.PrsHeadline,
                LexTypes = pgTsParser.PrsLexType
            };
        }
    }

    public class TextSearchTemplate : DatabaseObject, ITextSearchTemplate
    {
        public string Init { get; set; }
        public string Lexize { get; set; }
    }

    public static class TextSearchTemplateFactory
    {
        /// <summary>
        /// Init and Lexize are copied as the row's text, with no lookup of the functions they name.
        /// </summary>
        public static TextSearchTemplate Create(PgCatalog catalog, PgTsTemplate pgTsTemplate)
        {
            return new TextSearchTemplate
            {
                Name = pgTsTemplate.TmplName,
                SchemaName = catalog.PgNamespaces[pgTsTemplate.TmplNamespace].NspName,
                Init = pgTsTemplate.TmplInit,
                Lexize = pgTsTemplate.TmplLexize
            };
        }
    }
}
