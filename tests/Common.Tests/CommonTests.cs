/*
 * Tests shared helpers, each on its own: culture-aware string lookup with fallback, an XML-backed
 * event log entry whose attributes survive serialization, version range matching, a clock shifted
 * by a delta, text rendering of nested condition expressions and parsing of endpoint elements.
 * Only the resource test uses the dictionary built by Dictionary(). No test shares state with
 * another.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Pridanor.Common;
using Pridanor.Common.Data;
using Xunit;

namespace Pridanor.Common.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Member names match the Entry key attributes in Dictionary(), and the same key is also
        /// looked up by its plain string.
        /// </summary>
        private enum Keys { Greeting, Farewell }

        /// <summary>
        /// en-US, the default culture, holds both keys, while de-DE holds only Greeting, so a
        /// German lookup of Farewell must fall back.
        /// </summary>
        private static XmlElement Dictionary()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<ResourcesDictionary defaultCulture='en-US'>" +
                "<Culture name='en-US'><Entry key='Greeting'>Hello {0}</Entry><Entry key='Farewell'>Bye</Entry></Culture>" +
                "<Culture name='de-DE'><Entry key='Greeting'>Hallo {0}</Entry></Culture>" +
                "</ResourcesDictionary>");
            return doc.DocumentElement;
        }

        [Fact]
        public void ResourcesManagerLooksUpWithArgumentsAndFallsBack()
        {
            // de-AT has no culture of its own and resolves to de-DE through its neutral language,
            // which is reported as a Neutral match.
            var manager = new ResourcesManager<Keys>(Dictionary(), validate: false, trace: true, culture: new CultureInfo("de-AT"));

            Assert.Equal("de-DE", manager.CurrentCulture.Name);
            Assert.Equal(MappedCultureEntry.CultureMapType.Neutral, manager.GetMappedCultureEntry(new CultureInfo("de-AT")).Match);
            Assert.Equal("Hallo Ana", manager.Lookup(Keys.Greeting, "Ana"));
            // missing in German: the fallback culture's text
            Assert.Equal("Bye", manager.Lookup(Keys.Farewell));

            // an unsupported culture maps onto the fallback culture
            Assert.False(manager.IsSupportedCulture("fr-FR"));
            // With no French culture, fr-FR maps to the default (a Default match), and the current
            // culture becomes the very object held first in SupportedCultures.
            manager.ChangeCulture(new CultureInfo("fr-FR"));
            Assert.Equal(MappedCultureEntry.CultureMapType.Default, manager.GetMappedCultureEntry(new CultureInfo("fr-FR")).Match);
            Assert.Equal("Hello Ana", manager.Lookup("Greeting", "Ana"));
            Assert.Same(manager.SupportedCultures[0], manager.CurrentCulture);
        }

        [Fact]
        public void XObjectAttributesRoundTripThroughXml()
        {
            var entry = new XEventLogEntry(new XObject(XEventLogEntry.Tag).Element);
            // The offset is not UTC, but DateTimeOffset equality compares instants, so the later
            // assertion checks the moment rather than the stored offset.
            var when = new DateTimeOffset(2020, 2, 29, 23, 59, 58, TimeSpan.FromHours(-5));
            var id = Guid.NewGuid();
            entry.Version = 3;
            entry.DateTimeRecorded = when;
            entry.SystemId = id;
            entry.EventType = XEventLogEntry.EventEntryType.SecurityChangedAudit;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(entry.FullOuterXml());
            var read = new XEventLogEntry(doc.DocumentElement);

            Assert.Equal(3, read.Version);
            Assert.Equal(when, read.DateTimeRecorded);
            Assert.Equal(id, read.SystemId);
            Assert.Equal(XEventLogEntry.EventEntryType.SecurityChangedAudit, read.EventType);
            // TargetId was never set, so reading it back yields Guid.Empty.
            Assert.Equal(Guid.Empty, read.TargetId);
        }

        [Fact]
        public void VersionRangeMatchesBracketedRangesAndLiterals()
        {
            Assert.True(new VersionRange("[1.0.0.0-2.0.0.0]").Match("1.5.0.0"));
            Assert.False(new VersionRange("[1.0.0.0-2.0.0.0)").Match("2.0.0.0"));
            Assert.True(new VersionRange("[1.2.3.4]").Match("1.2.3.4"));
        }

        [Fact]
        public void MockTimeAddsItsDelta()
        {
            var time = new MockTime();
            time.IncrementDelta(TimeSpan.FromHours(2));

            Assert.Equal(TimeSpan.FromHours(2), time.Delta);
            Assert.True(time.DateTimeUtcNow > DateTime.UtcNow.AddHours(1));
        }

        [Fact]
        public void ConditionExpressionTextGroupsEachExpression()
        {
            var a = new ConditionPredicate("A", ConditionalOperator.Equals, valueName: "@a");
            var b = new ConditionPredicate("B", ConditionalOperator.Equals, valueName: "@b");
            var c = new ConditionPredicate("C", ConditionalOperator.Equals, valueName: "@c");
            // The expected text shows each nested expression in its own parentheses, each
            // predicate with a leading space, and NOT wrapping the whole.
            var expression = new ConditionExpression(new ConditionExpression(a, ExpressionOperator.Or, b), ExpressionOperator.And, c).Negate();

            Assert.Equal("NOT (( [A] = (@a) OR  [B] = (@b)) AND  [C] = (@c))", expression.ToString());
        }

        [Fact]
        public void ServiceEndpointKeepsUserSelectableBesideUseDefault()
        {
            // userSelectable and useDefault are read separately: the endpoint is displayable while
            // UseDefault stays false, and the collection is indexed by the name attribute.
            var endpoints = new ServiceEndpointCollection(new[]
            {
                XElement.Parse("<SERVICE name='US' desc='United States' userSelectable='true' useDefault='false'/>")
            });

            Assert.Equal("US", endpoints.DisplayableEndpoints.Single().Name);
            Assert.False(endpoints["US"].UseDefault);
        }
    }
}
