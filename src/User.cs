/*
 * Holds a user's token, identity fields and two 64-bit time values. ToString prints each as a
 * label, a tab and the value, one per line.
 */
using System;
using UnityEngine;

[Serializable]
public class User
{
    public string token;
    public string user_email;
    public string user_nicename;
    public string user_display_name;
    public Int64 expires_at;
    public Int64 renew_after;

    public override string ToString()
    {
        return  "token :\t" + token + 
                "\nemail :\t" + user_email + 
                "\nnicename :\t" + user_nicename + 
                "\ndisplay_name :\t" + user_display_name + 
                "\nexpires_at :\t" + expires_at + 
                "\nrenew_after :\t" + renew_after;
    }
}
