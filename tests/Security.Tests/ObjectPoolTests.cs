using System;
using System.Threading;
using System.Threading.Tasks;
using AlmeZo.CALLEDOR.Utilities.ObjectPooling;
using Xunit;

namespace Security.Tests
{
    [Poolable(true, 2, 4, 4)]
    public class PooledWorker : IPoolable
    {
        public object Config;
        public bool Active;
        public void Construct(object configuration) { Config = configuration; }
        public void Create() { }
        public void Activate() { Active = true; }
        public void Deactivate() { Active = false; }
        public void Destroy() { }
    }

    public class ObjectPoolTests
    {
        [Fact]
        public void HandsOutGrowsToItsCapAndRefusesWhenExhausted()
        {
            var pool = new ObjectPool(typeof(PooledWorker)).CreatePool("cfg", true);
            Assert.Equal(2, pool.GetPoolSize());

            var drawn = new PooledWorker[4];
            for (int i = 0; i < 4; i++) drawn[i] = (PooledWorker)pool.Draw();
            Assert.All(drawn, w => { Assert.True(w.Active); Assert.Equal("cfg", w.Config); });
            Assert.Equal(4, pool.GetPoolSize());
            Assert.Equal(0, pool.GetFreeCounts());
            Assert.Throws<InvalidOperationException>(() => pool.Draw());

            pool.Return(drawn[0]);
            Assert.False(drawn[0].Active);
            Assert.Same(drawn[0], pool.Draw());
            Assert.Throws<InvalidOperationException>(() => pool.Return(new PooledWorker()));
        }

        [Fact]
        public void WaitsForAReturnWhenItMayNotExhaust()
        {
            var pool = new ObjectPool(typeof(PooledWorker)).CreatePool(null, false, 1, 1, 1, 5000);
            var only = (PooledWorker)pool.Draw();
            var giveBack = Task.Run(() => { Thread.Sleep(300); pool.Return(only); });
            Assert.Same(only, pool.Draw());
            giveBack.Wait();
        }

        [Fact]
        public void RefusesATypeThatIsNotPoolable()
        {
            Assert.Throws<ArgumentException>(() => new ObjectPool(typeof(string)));
        }
    }
}
