# Builds the sample export that AccountBRAMEREX reads: tab-separated GB2312 text, CRLF lines, no
# header row (columns as the plug-in reads them by position, a0, a1, ...).
#   python3 make_sample.py tests/BRAMEREX.Tests/TestData
# writes sample_book_2023_1.zip (the .TXT files of 2023; Login wants a path of four "_" parts)
# and sample_years.zip (book_2022.zip and book_2023.zip).
import zipfile, io, sys
T = '\t'
def txt(rows, quote=False):
    lines = []
    for r in rows:
        cells = ['"%s"' % c for c in r] if quote else r
        lines.append(T.join(cells))
    return ('\r\n'.join(lines) + ('\r\n' if lines else '')).encode('gb2312')

# Columns the plug-in reads are named; the others (here filled with likely values) pass through.
# KJKM: a0 code, a2 level, a4 auxiliary type name, a6 unit, a7 direction (借/贷)
kjkm = [
 ['1001','库存现金','1','资产','','0','','借'],
 ['1002','银行存款','1','资产','','0','','借'],
 ['100201','美元户','2','资产','','0','','借'],
 ['1122','应收账款','1','资产','单位','0','','借'],
 ['1221','其他应收款','1','资产','人员','0','','借'],
 ['1405','库存商品','1','资产','存货','1','件','借'],
 ['2202','应付账款','1','负债','单位','0','','贷'],
 ['2221','应交税费','1','负债','','0','','贷'],
 ['222101','应交增值税','2','负债','','0','','贷'],
 ['22210101','进项税额','3','负债','','0','','借'],
 ['4001','实收资本','1','权益','','0','','贷'],
 ['6001','主营业务收入','1','损益','','0','','贷'],
 ['6602','管理费用','1','损益','部门','0','','借'],
]
# WLDW: a0, a1 name, a2 客户/供应商; CHXX: a0, a1, a2 specification, a3 unit; PERSON, XMXX, BMXX: a0, a1
wldw = [['c001','华东客户','客户','310100000000001'],['s001','华南供应商','供应商','440100000000002']]
chxx = [['i001','商品甲','500g','件']]
person = [['e001','张三']]
xmxx = [['p001','项目一']]
bmxx = [['d01','行政部']]

def kmye_row(code, cur, aux, dr, cr, month, qd='0', fd='0'):
    # KMYE: a0 code, a1 currency, a2 auxiliary item (its first letter is its type), a3..a14 amounts, a15 month
    return [code, cur, aux, dr, cr, qd, '0', fd, '0', '0', '0', '0', '0', dr, cr, month]

def year(y, kmye, qclj, jzpz):
    # DZZB: a8 year
    dzzb = [['001','示例商贸有限公司','小企业会计准则','CNY','4-2-2','一般纳税人','91310000000000000X','',y]]
    return {
      'DZZB.TXT': txt(dzzb), 'KJKM.TXT': txt(kjkm), 'KMYE.TXT': txt(kmye, quote=True),
      'QCLJ.TXT': txt(qclj), 'JZPZ.TXT': txt(jzpz), 'WLDW.TXT': txt(wldw), 'CHXX.TXT': txt(chxx),
      'PERSON.TXT': txt(person), 'XMXX.TXT': txt(xmxx), 'BMXX.TXT': txt(bmxx)}

# JZPZ: a5 code, a8 currency, a14 auxiliary item (its first letter is its type)
def pz(date, no, line, summ, code, dr, cr, aux='', cur='CNY', rate='1', fcur='0', qty='0', price='0'):
    return [date, '记', no, line, summ, code, dr, cr, cur, rate, fcur, qty, price, '张三', aux]

y2022 = year('2022',
  [kmye_row('1001','CNY','','5000','0','01'), kmye_row('4001','CNY','','0','5000','01')],
  [],
  [pz('2022-01-08','1','1','收回货款','1001','800','0'), pz('2022-01-08','1','2','收回货款','1122','0','800','c001')])
y2023 = year('2023',
  [kmye_row('1001','CNY','','5000','0','03'),
   kmye_row('100201','USD','','6800','0','03', fd='1000'),
   kmye_row('1122','CNY','','3000','0','03'),
   kmye_row('1122','CNY','c001','3000','0','03'),
   kmye_row('1405','CNY','','2000','0','03', qd='40'),
   kmye_row('2202','CNY','','0','1500','03'),
   kmye_row('4001','CNY','','0','15300','03'),
   kmye_row('1001','CNY','','6000','0','04')],
  # QCLJ: a0 code, a1 auxiliary item, year totals a2 dr, a3 qty dr, a4 fcur dr, a5 cr, a6 qty cr, a7 fcur cr
  [['1001','','20000','0','0','18000','0','0'],
   ['1122','','5000','0','0','4000','0','0'],
   ['1122','c001','5000','0','0','4000','0','0']],
  [pz('2023-03-05','1','1','收回货款','1001','1000','0'), pz('2023-03-05','1','2','收回货款','1122','0','1000','c001'),
   pz('2023-03-10','2','1','购入商品','1405','500','0','i001',qty='10',price='50'), pz('2023-03-10','2','2','购入商品','2202','0','500','s001'),
   pz('2023-03-20','3','1','外币收入','100201','680','0',cur='USD',rate='6.8',fcur='100'), pz('2023-03-20','3','2','外币收入','6001','0','680'),
   pz('2023-03-25','4','1','报销','6602','200','0','d01'), pz('2023-03-25','4','2','报销','1221','0','200','e001')])

def zipbytes(files):
    b = io.BytesIO()
    with zipfile.ZipFile(b, 'w', zipfile.ZIP_DEFLATED) as z:
        for n, d in files.items():
            zi = zipfile.ZipInfo(n, (2023, 4, 1, 0, 0, 0)); zi.compress_type = zipfile.ZIP_DEFLATED
            z.writestr(zi, d)
    return b.getvalue()

out = sys.argv[1]
open(out + '/sample_book_2023_1.zip', 'wb').write(zipbytes(y2023))
open(out + '/sample_years.zip', 'wb').write(zipbytes({'book_2022.zip': zipbytes(y2022), 'book_2023.zip': zipbytes(y2023)}))
