/*
 * Runs a callback once after a delay, using the scheduler of PageGalleryView.Current, which must
 * be set at construction. Each constructor fills only the fields that its own callback reads.
 */
using System;
using CocosSharp;

namespace Scheduling
{
    class DelayedInvoker<T>
    {
        public DelayedInvoker(Action<T> action, T argument, float delay)
        {
            actionWithArgument = action;
            this.argument = argument;
            PageGallery.PageGalleryView.Current.ScheduleOnce(InvokeWithArgument, delay);
        }

        /// <summary>
        /// The elapsed time passed in by the scheduler is ignored.
        /// </summary>
        void InvokeWithArgument(float elapsed)
        {
            actionWithArgument(argument);
        }

        public DelayedInvoker(Action action, float delay)
        {
            actionWithoutArgument = action;
            PageGallery.PageGalleryView.Current.ScheduleOnce(InvokeWithoutArgument, delay);
        }

        void InvokeWithoutArgument(float elapsed)
        {
            actionWithoutArgument();
        }

        Action<T> actionWithArgument;
        T argument;
        Action actionWithoutArgument;
    }
}
