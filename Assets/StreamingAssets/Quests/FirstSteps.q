<?xml version="1.0" encoding="utf-8"?>
<Quest xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema">
  <persistentID>500</persistentID>
  <readyForTranslation>false</readyForTranslation>
  <rank>-1</rank>
  <name>First Steps</name>
  <discription>Learn the ropes.</discription>
  <filePath />
  <objectives>
    <QuestObjective>
      <persistentID>0</persistentID>
      <name>Dock</name>
      <discription>Dock at the station.</discription>
      <completed>false</completed>
      <failed>false</failed>
      <isActive>false</isActive>
    </QuestObjective>
    <QuestObjective>
      <persistentID>1</persistentID>
      <name>Report</name>
      <discription>Report back.</discription>
      <completed>false</completed>
      <failed>false</failed>
      <isActive>false</isActive>
    </QuestObjective>
  </objectives>
  <completed>false</completed>
  <failed>false</failed>
  <isMainQuest>true</isMainQuest>
  <isBounty>false</isBounty>
</Quest>