/*
 * Exercises EventBroker and the event types. A published message reaches subscribers of its own
 * type and of object, but not those of an unrelated type. A progress argument turns a byte count
 * into a fraction and a line of text, and each event gives back what its constructor or
 * initializer set.
 */
using System;
using System.Collections.Generic;
using RALBEVAN.Events;
using Xunit;

public class EventsTests
{
    [Fact]
    public void BrokerDeliversAMessageToSubscribersOfItsTypeOnly()
    {
        var gains = new List<object>();
        var delays = new List<object>();
        var all = new List<object>();
        // Each using disposes its subscription at the end of the block, so publishes made after it
        // no longer reach these lists.
        using (EventBroker.AsObservable<GainChangedEvent>().Subscribe(gains.Add))
        using (EventBroker.AsObservable<DelayChangedEvent>().Subscribe(delays.Add))
        using (EventBroker.AsObservable<object>().Subscribe(all.Add))
        {
            var gain = new GainChangedEvent(5);
            EventBroker.Publish(gain, null);
            Assert.Contains(gain, gains);
            Assert.DoesNotContain(gain, delays);
            Assert.Contains(gain, all);
        }
    }

    [Fact]
    public void ProgressEventArgGivesFractionAndText()
    {
        // 512 of 2048 bytes gives 512 / 2048 = 0.25.
        var p = new ProgressEventArg(512, 2048);
        Assert.Equal(0.25, p.CurrentProgress);
        Assert.Equal("512 of 2048 bytes", p.ProgressText);
    }

    [Fact]
    public void EventsCarryWhatTheyAreGiven()
    {
        Assert.Equal(5, new GainChangedEvent(5).ChannelNumber);
        Assert.Equal(3, new DelayChangedEvent(3).ChannelNumber);
        Assert.Equal("lost", new OperationFailedEvent { FailureMessage = "lost" }.FailureMessage);
        Assert.True(new AmplifierModifiedEvent { AmplifierModified = true }.AmplifierModified);
        Assert.Equal("ready", new StatusMessageEventArg("ready").StatusMessage);
    }
}
