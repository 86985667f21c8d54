using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.Events
{
    /** Manages access to the Events API. This allows you to view a list of events
     * and increment the number of times they have occurred.
     */
    public interface IEventsClient
    {
        /** Asynchronously retrieves the set of all events defined in the game.
         *
         * @param source What source to include in loading. If source is ReadCacheOrNetwork,
         *               gets the cached data if found. Otherwise, it refreshes the data.
         * @param callback The function to be invoked upon success or failure. On
         *        success, the method receives ResponseStatus.Success and a
         *        List of IEvents. On failure, an appropriate failure code is
         *        passed.
         */
        void FetchAllEvents(DataSource source, Action<ResponseStatus, List<IEvent>> callback);

        /** Asynchronously retrieves the specified event. 
         *
         * @param source What source to include in loading. If source is ReadCacheOrNetwork,
         *               gets the cached data if found. Otherwise, it refreshes the data.
         * @param eventId The ID of the event to load.
         * @param callback The function to be invoked upon success or failure.
         */
        void FetchEvent(DataSource source, string eventId, Action<ResponseStatus, IEvent> callback);

        /** Increments the specified event by a specified number of steps.
         *
         * @param eventId The ID of the event to increment.
         * @param stepsToIncrement The number of steps to increment the event by.
         */
        void IncrementEvent(string eventId, uint stepsToIncrement);
    }
}
