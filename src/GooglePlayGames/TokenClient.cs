using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    /**
     * A client for managing Google authentication tokens.
     */
    internal interface TokenClient
    {
        /**
         * Gets the user's email address. The email address returned
         * is selected by the user from the accounts present on the
         * device. There is no guarantee this uniquely identifies the
         * player. For unique identification use the id property of the player.
         *
         * The player needs to have an email address associated with
         * the account.
         *
         * <p>This method must not be called on the UI thread.
         *
         * <p>See {@link #GetEmail(Action<CommonStatusCodes, string>)} for an asynchronous version of this API.
         *
         * @return The user's email address that they selected to share with
         *         the application.
         */
        string GetEmail();


        /**
         * Same functionality as {@link #GetEmail()}, but provides
         * an asynchronous result.
         *
         * @param callback The callback to invoke when the operation is complete.
         * 
         */
        void GetEmail(Action<CommonStatusCodes, string> callback);


        /**
         * Returns an Oauth2 access token for the user and scope. This
         * access token is suitable for calls to Google web services.
         *
         * @return An Oauth2 access token string.
         */
        string GetAccessToken();


        /**
         * Retrieves an id_token for the player. The id_token resulting is a
         * JSON Web Token (JWT) that securely identifies a Google user.
         *
         * <p>This method must not be called on the UI thread.
         *
         * @param serverClientId The client id for the server (usually
         * from the developer console).
         * @param idTokenCallback Function to call to return the identity token.
         */
        void GetIdToken(string serverClientId, Action<string> idTokenCallback);


        /**
         * Set the rationale to display in the permissions dialog when
         * requesting offline access.
         *
         * @param rationale A string to show to the user explaining why we need
         * the offline access (encouraging them to say yes).
         */
        void SetRationale(string rationale);
    }
}
