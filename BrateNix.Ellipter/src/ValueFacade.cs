/// <summary>
/// Passes every call straight to a static member of am and returns its result unchanged; the two
/// totals hand their params array of n keys through as given. No state, checks or conversions are
/// added here, so all behaviour comes from am.
/// </summary>
public static class ValueFacade
{
    public static long GetTotalLong( params n[] keys ) => am.uc( keys );
 
    public static int GetTotalInt( params n[] keys ) => am.ud( keys );

    public static string GetFirstText( ) => am.ug( );

    public static string GetSecondText( ) => am.uh( );

    public static string GetThirdText( ) => am.ui( );

    public static string GetFourthText( ) => am.uj( );

    public static string GetFifthText( ) => am.uk( );

    public static string GetSixthText( ) => am.ul( );

    public static string GetSeventhText( ) => am.um( );

    public static string GetEighthText( ) => am.un( );

    public static long GetLongValue( ) => am.uo( );

    public static long[] GetLongValues() => am.up( );

    public static string[] GetStringValues() => am.uq( );

    public static string[] GetStringArray() => am.ur( );
}
