using System;
using JitterDemo.Scenes;

namespace SmartArrangement.PhysicsSimulatorDemo
{
    /// <summary>
    /// The physics demo: builds each JitterDemo scene into the demo's world and steps it for
    /// three simulated seconds. The demo host draws nothing (see README).
    /// </summary>
    public static class PhysicsSimulatorDemo
    {
        public static void Run()
        {
            Func<global::JitterDemo.JitterDemo, Scene>[] scenes = {
                d => new Domino(d), d => new Jenga(d), d => new Wall(d), d => new Pyramid(d), d => new Tower(d) };
            foreach (Func<global::JitterDemo.JitterDemo, Scene> create in scenes)
            {
                global::JitterDemo.JitterDemo demo = new global::JitterDemo.JitterDemo();
                Scene scene = create(demo);
                scene.Build();
                for (int i = 0; i < 300; i++)
                    demo.World.Step(0.01f, true);
                Program.OutputText(scene.GetType().Name + ": " + demo.World.RigidBodies.Count + " bodies stepped", true);
            }
        }
    }
}
