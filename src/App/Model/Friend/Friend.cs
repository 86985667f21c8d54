/*
 * A User plus friend-list display data: new, logged-in and room flags, job name and job level.
 */
namespace App.Model.Friend
{
    using UnityEngine;

    public class Friend : User
    {
        public bool is_new; //新規かどうか
        public bool is_login; //ログイン中か
        public bool is_room; //ルーム作成中か()
        public string job_name; // ジョブ名
        public int job_level; // ジョブLv
    }
}
