using Xunit;

namespace SmartArrangement.Tests
{
    [Collection("Program")]
    public class StartTests
    {
        readonly ProgramFixture app;
        public StartTests(ProgramFixture app) { this.app = app; }

        [Fact]
        public void StartLoadsTheDatabaseAndShowsTheFirstGraph()
        {
            Assert.Equal(9, MeshView.spatialgraphs.Count);
            Assert.Equal("chair", MeshView.spatialgraphs[0].classname);
            Assert.Same(MeshView.spatialgraphs[0], app.View.currgraph);
            // each part mesh was read and placed at its node, and the contacts joined the parts
            ComponentGraph g = app.View.currgraph;
            Assert.Equal(4, g.meshComponents.Count);
            Assert.Equal(3, g.contacts.Count);
            Assert.Equal(-0.35, g.meshComponents[2].mesh.MinCoord().y, 9);
        }
    }
}
