/*
 * Map sizes and AI densities for each mode; the ifn values equal ParametersManager's but are
 * separate copies.
 */
using UnityEngine;
/**
 * 共享数据
 * */
public static class sharedParams
{
    public static Vector2 ifn_mode_mapsize = new Vector2(40, 15);
    public static int ifn_mode_ai_density = 60;

    public static Vector2 team_mode_mapsize = new Vector2(20, 13);
    public static int team_mode_ai_density = 60;
}
