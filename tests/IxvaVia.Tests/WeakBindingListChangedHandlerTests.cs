/*
 * Tests a helper that hooks a BindingList's ListChanged event for an owner it holds only weakly. A
 * change must reach the callback with the live owner and the list as sender. Once the owner is
 * collected, a change must run nothing and leave the helper collectable, and a null list or
 * callback must be refused.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Infragistics.Windows.Editors;
using Xunit;

namespace IxvaVia.Tests
{
    public class WeakBindingListChangedHandlerTests
    {
        private class Owner
        {
            public int Changes;
        }

        /// <summary>
        /// A static field lets the collectable owner's lambda count calls without capturing any
        /// local.
        /// </summary>
        private static int collectedOwnerCalls;

        [Fact]
        public void AChangeReachesTheLiveOwnersHandler()
        {
            var list = new BindingList<string>();
            var owner = new Owner();
            object seenSender = null;
            new WeakBindingListChangedHandler<Owner>((o, sender, e) => { o.Changes++; seenSender = sender; }, owner, list);

            list.Add("C12");

            Assert.Equal(1, owner.Changes);
            Assert.Same(list, seenSender);
        }

        [Fact]
        public void OnceTheOwnerIsCollectedTheNextChangeReachesNoHandlerAndUnhooks()
        {
            var list = new BindingList<string>();
            WeakReference hookedHandler = HookCollectableOwner(list);
            // Reclaims the owner, which only the helper's weak reference points to.
            Collect();

            list.Add("C12");
            // Once the change has unhooked the helper, this collection reclaims the helper itself.
            Collect();

            Assert.Equal(0, collectedOwnerCalls);
            // Only the list held the handler: once unhooked, nothing keeps it alive.
            Assert.False(hookedHandler.IsAlive);
        }

        [Fact]
        public void ANullListOrHandlerIsRefused()
        {
            Assert.Throws<ArgumentNullException>(() => new WeakBindingListChangedHandler<Owner>((o, s, e) => { }, new Owner(), null));
            Assert.Throws<ArgumentNullException>(() => new WeakBindingListChangedHandler<Owner>(null, new Owner(), new BindingList<string>()));
        }

        /// <summary>
        /// Without inlining, the owner and helper never live in the test's own frame, where the JIT
        /// might keep them reachable.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference HookCollectableOwner(BindingList<string> list)
        {
            return new WeakReference(new WeakBindingListChangedHandler<Owner>((o, s, e) => collectedOwnerCalls++, new Owner(), list));
        }

        /// <summary>
        /// Collects again after finalizers run, so objects freed by finalization are reclaimed too.
        /// </summary>
        private static void Collect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
