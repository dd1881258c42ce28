namespace Melnoro.IKPBasis.TM
{
    /// <summary>
    /// Группы опроса МЭК 60870-5: общий опрос и группы 1-16. Значение - номер бита в маске групп
    /// измерения (общий опрос - бит 0, группа n - бит n); ALL - все группы, бита не имеет.
    /// </summary>
    public enum GroupsSurvey
    {
        GENERAL = 0,
        GROUP1 = 1,
        GROUP2 = 2,
        GROUP3 = 3,
        GROUP4 = 4,
        GROUP5 = 5,
        GROUP6 = 6,
        GROUP7 = 7,
        GROUP8 = 8,
        GROUP9 = 9,
        GROUP10 = 10,
        GROUP11 = 11,
        GROUP12 = 12,
        GROUP13 = 13,
        GROUP14 = 14,
        GROUP15 = 15,
        GROUP16 = 16,
        ALL = 17
    }
}
