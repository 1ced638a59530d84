using UnityEngine;

/// <summary>
/// Вывод иконки и таймера до окончания действия знака
/// </summary>
internal class QuestionFrame : BaseSignFrame
{
    public QuestionFrame(FormManager formManager) : base(formManager)
    {
    }

    public override string PrefabName
    {
        get
        {
            return "QuestionFrame";
        }
    }

    public override SignType Sign
    {
        get
        {
           return SignType.Question;
        }
    }
}
