/*
 * Tests ProductStore against a bucket listing and product manifest served by LocalHttp, its checks
 * on bucket name and scheme, and which download URIs DomainAndSchemeVerifier allows.
 */
using System;
using Pridanor.Agent.Core.Store;
using Pridanor.Agent.Core.Utils;
using Xunit;

namespace Agent.Tests
{
    public class StoreTests
    {
        const string Listing = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<ListBucketResult xmlns=""http://s3.amazonaws.com/doc/2006-03-01/"">
  <Contents><Key>win/Fetch-1.9.0.msi</Key><LastModified>2020-01-01T00:00:00.000Z</LastModified><Size>10</Size></Contents>
  <Contents><Key>win/Fetch-1.10.0.msi</Key><LastModified>2020-02-01T00:00:00.000Z</LastModified><Size>11</Size></Contents>
  <Contents><Key>win/Fetch-2.0.0-PRE.msi</Key><LastModified>2020-03-01T00:00:00.000Z</LastModified><Size>12</Size></Contents>
  <Contents><Key>mac/Fetch-3.0.0.pkg</Key><LastModified>2020-03-01T00:00:00.000Z</LastModified><Size>13</Size></Contents>
</ListBucketResult>";

        const string Products = @"[{""Name"":""Fetch"",""Files"":[
  {""Platform"":""win"",""Extension"":""msi"",""Folder"":""win"",""SearchTerm"":""Fetch-[VERSION]""},
  {""Platform"":""mac"",""Extension"":""pkg"",""Folder"":""mac"",""SearchTerm"":""Fetch-[VERSION]""}]}]";

        [Fact]
        public void StoreChoosesProductFromListingAndManifest()
        {
            using (new LocalHttp(url => url.AbsolutePath == "/" ? Listing : url.AbsolutePath == "/products.json" ? Products : null))
            {
                // A bucket name with dots is used as the host itself, while a plain name such as
                // "builds" gets the s3.amazonaws.com suffix, as the next test shows.
                var store = new ProductStore("downloads.store.example", "http", Contexts.New());

                Assert.True(store.Load());
                // 1.10.0 wins over 1.9.0, so versions are compared by number rather than as text,
                // and the newer 2.0.0-PRE file is not taken as the latest.
                Assert.Equal("http://downloads.store.example/win/Fetch-1.10.0.msi", store.GetBucketItemLatest("Fetch", "win", "msi").Link);
                Assert.Equal("1.9.0", store.GetBucketItemByVersion("Fetch", "win", "msi", "1.9.0").Version);
                // The PRE file does not answer for version 2.0.0 either.
                Assert.Null(store.GetBucketItemByVersion("Fetch", "win", "msi", "2.0.0"));
                Assert.Null(store.GetBucketItemLatest("Fetch", "linux", "deb"));
            }
        }

        [Fact]
        public void StoreRefusesBadBucketOrScheme()
        {
            // An upper-case letter or underscore makes the bucket name invalid, and ftp is refused
            // as a scheme.
            Assert.Throws<ArgumentException>(() => new ProductStore("Bad_Bucket", "https", Contexts.New()));
            Assert.Throws<ArgumentException>(() => new ProductStore("builds", "ftp", Contexts.New()));
            Assert.Equal("https://builds.s3.amazonaws.com/products.json", new ProductStore("builds", "https", Contexts.New()).ProductManifestUri.ToString());
        }

        [Theory]
        [InlineData("https://pridanor.com/a", true)]
        [InlineData("https://downloads.pridanor.eu/x.msi", true)]
        [InlineData("http://pridanor.com/a", false)]
        [InlineData("https://evilpridanor.com/a", false)]
        [InlineData("https://pridanor.com.evil.example/a", false)]
        [InlineData("not a uri", false)]
        public void VerifierAllowsOnlyHttpsOnListedDomains(string uri, bool allowed)
        {
            Assert.Equal(allowed, DomainAndSchemeVerifier.IsWhitelistedDomain(uri));
        }
    }
}
