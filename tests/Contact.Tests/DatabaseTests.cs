using System.Data;
using System.IO;
using System.Linq;
using WindowsFormsApplication8;
using Xunit;

public class DatabaseTests
{
    [Fact]
    public void CheckDbFindsTellOnceAtachDbHasAttachedIt()
    {
        using (var server = new SqlServerStandIn())
        {
            server.Connect("master");
            Assert.False(ClsSetting.CheckDB(server.Server, "sa", "secret"));
            Assert.Equal(new[] { "بانک اطلاعاتی با موفقیت نصب گردید." }, Host.Dialogs(ClsSetting.AtachDB));
            Assert.True(ClsSetting.CheckDB(server.Server, "sa", "secret"));
            Assert.False(ClsSetting.CheckDB(server.Server, "sa", "wrong"));
        }
    }
}
