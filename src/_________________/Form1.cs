using System.Windows.Forms;

namespace ТаблоКонфигуратор
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }
    }
}
