/*
 * A WOPI co-authoring link on the configured iManage host resolves to a descriptor. The "210.374"
 * just before the query must give document number 210 and version "374".
 */
using System;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Config;
using Xunit;

namespace Lornetec.Dms.Tests;

public sealed class ImanageCoAuthorLinkTests
{
    [Fact]
    public void LinkWithNumberAndVersionBeforeTheQuery_KeepsItsVersion()
    {
        var resolver = new ImanageCoAuthorInputFileResolver(
            new DefaultImanageEndpointProvider(new MemoryImanageEndpointStore(new Uri("https://imanage.example.test"))));

        // The wopisrc query repeats the id in encoded form; the assertions show the version read
        // from the path is kept.
        var document = Assert.IsType<ImanageFileDescriptor>(resolver.Resolve(
            "https://imanage.example.test/work/webdav/server/libraries/QA_MASTER/wopi/files/QA_MASTER!210.374"
            + "?wopisrc=%2Fworkspace%2FWOPIFiles%2Fwork%21QA_MASTER%21210.374"));

        Assert.Equal(210, document.DocumentNumber);
        Assert.Equal("374", document.Version);
    }
}
