namespace Ixdavel.Acad.Ui;

/// <summary>Что делать с промежуточными опорами при добавлении цепи (ЦПС).</summary>
public enum CircuitPoleAction
{
    /// <summary>Опоры не трогаются.</summary>
    Keep,
    /// <summary>Промежуточные — «под провод».</summary>
    SetTo,
    /// <summary>На приёмах ставятся опорные укрупнения.</summary>
    AddPoles,
    /// <summary>Короткие опоры заменяются на анкерные длинные.</summary>
    Replace,
}

/// <summary>Чем закрыто окно точки/препятствия профиля.</summary>
public enum PointAction
{
    /// <summary>Введённое значение принято.</summary>
    Finish,
    /// <summary>Отметку указать текстом на чертеже.</summary>
    PickText,
}
