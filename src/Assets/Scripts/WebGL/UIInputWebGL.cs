// WebGL에서도 입력 받는 NGUI UIInput
public class UIInputWebGL : UIInput
{
}
