/// <summary>
/// Plain data class, not a component, holding a user's ids, names, avatar, star, level, VIP data,
/// contact fields, state, exp and two balances.
/// </summary>
public class UserEntity
{
    public string userId;
    public string username; 
    public string displayName;
    public string avatar;
    public float star;
    public int level;
    public int sex;
    public string vipName;
    public int vipId;
    public string avatarType;
    public string tel;
    public double exp;
    public string email;
    public int state;
    public double balanceKMK;
    public double balanceKMS;
    public int type;
}
